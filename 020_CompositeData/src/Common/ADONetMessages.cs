/*
 * Turns a message key into display text by looking it up in AdoProperties.ResourceManager,
 * appending the key in square brackets and optionally filling placeholders with string.Format.
 */
using System;
using System.Resources;

namespace Composite.Data.Common
{
	internal class ADONetMessages : ResourceManager, ADONetMessageKeys
	{
          public override String GetString(String key)
          {
              // If the lookup returns null, the concatenation still yields "[ADO.NET-key]". The
              // bracketed suffix contains no braces, so a later string.Format leaves it untouched.
              return AdoProperties.ResourceManager.GetString(key) + GetErrorNumber(key);
          }
          private String GetErrorNumber(String key)
          {
              return "[ADO.NET-" + key + "]";
          }
	    public String msg(String key)
		{
			return GetString(key);
		}
	
		public String msg(String key,String param1)
		{
			return string.Format(GetString(key), param1);
		}
	
		public String msg(String key,String param1,String param2)
		{
			return string.Format(GetString(key), param1, param2);
		}
	
		public String msg(String key,String param1,String param2,String param3)
		{
			return string.Format(GetString(key), param1, param2, param3);
		}
	    
		public String msg(String key, String[] args)
		{
			return string.Format(GetString(key), args);
		}


	}
}

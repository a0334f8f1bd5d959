/*
 * getBundle accepts exactly one base name, matched case-sensitively, and returns a new
 * ADONetMessages on each call; any other name throws System.Exception.
 */
using System;
namespace Composite.Data.Common
{
    internal class ResourceBundle
    {
        internal ResourceBundle()
        {

        }

        public static ADONetMessages getBundle(String baseName)
        {
            if (string.Equals(baseName, "cs.ADONet.driver.resources.ADONetMessages"))
            {
                return new ADONetMessages();
            }
            else
            {
                throw new System.Exception("error");
            }
        }

    }
}

namespace Elteno.Dxp.Application.Configurators
{
	using System;
	using Antlr.Runtime;
	using System.Collections.Generic;
	using Elteno.Dxp.Data.DataProperties;
	using System.Text;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Application.Properties;
	
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "3.4")]
	[CLSCompliant(false)]
	internal class ConfigurationParser : Parser
	{
		public class ParsedBlock
		{
			private readonly IList<ParsedAssignment> assignments;
			private readonly IList<ParsedCall> calls;
			
			public ParsedBlock()
			{
				this.assignments = new List<ParsedAssignment>();
				this.calls = new List<ParsedCall>();
			}
			
			public IList<ParsedAssignment> Assignments
			{
				get
				{
					return this.assignments;
				}
			}
			
			public IList<ParsedCall> Calls
			{
				get
				{
					return this.calls;
				}
			}
			
			public void Add(ParsedAssignment a)
			{
				this.assignments.Add(a);
			}
			
			public void Add(ParsedCall c)
			{
				this.calls.Add(c);
			}
		}
		
		private readonly ParsedBlock parsedBlock = new ParsedBlock();
		
		public class ParsedAssignment
		{
			private readonly string name;
			private readonly object value;
			
			public ParsedAssignment(string name, object value)
			{
				this.name = name;
				this.value = value;
			}
			
			public string Name
			{
				get
				{
					return this.name;
				}
			}
			
			public object Value
			{
				get
				{
					return this.value;
				}
			}
		}
		
		public class ParsedCall
		{
			private readonly string name;
			private readonly ConfigurationParameterCollection parameters;
			
			public ParsedCall(string name)
			{
				this.name = name;
				this.parameters = new ConfigurationParameterCollection();
			}
			
			public string MethodName
			{
				get
				{
					return this.name;
				}
			}
			
			public ConfigurationParameterCollection Parameters
			{
				get
				{
					return this.parameters;
				}
			}
			
			public void AddParameter(ParsedAssignment a)
			{
				this.parameters.SetValue(a.Name, a.Value);
			}
		}
		
		// Gets the parsed configuration.
		internal ParsedBlock ParsedConfiguration
		{
			get { return this.parsedBlock; }
		}
		
		private string UnquoteString(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 1; i < s.Length - 1; )
			{
				if (s[i] == '\\')
				{
					b.Append(s[i + 1]);
					i += 2;
				}
				else
				{
					b.Append(s[i]);
					++i;
				}
			}
			return b.ToString();
		}
		
		public override void ReportError(RecognitionException e)
		{
			throw e;
		}
		
		/// <summary>
		/// Parses a list of parameter definitions/assignments followed by a list of
		/// configurator calls.
		/// </summary>
		[GrammarRule("block")]
		private void block()
		{
			try
			{
				while (true)
				{
					int alt1 = 2;
					switch( ((IIntStream) this.input).LA(1) ) 
					{
					case 5:
						{
							int LA1_1 = ((IIntStream) this.input).LA(2);
							
							if ( (LA1_1 == T__16) )
							{
								alt1 = 1;
							}
							
						}
						break;
					case 8:
						{
							alt1 = 1;
						}
						break;
					
					}
					
					if (alt1 != 1)
					{
						break;
					}
					
					this.PushFollow(Follow._param_def_in_block67);
					ConfigurationParser.ParsedAssignment param_def1 = this.param_def();
					this.PopFollow();
					
					this.parsedBlock.Add(param_def1);
				}
				
				while (true)
				{
					int alt2 = 2;
					int LA2_0 = ((IIntStream) this.input).LA(1);
					
					if ( (LA2_0 == 5) )
					{
						alt2 = 1;
					}
					
					if (alt2 != 1)
					{
						break;
					}
					
					this.PushFollow(Follow._config_call_in_block87);
					ConfigurationParser.ParsedCall c = this.config_call();
					this.PopFollow();
					
					this.parsedBlock.Add(c);
				}
				
			}
			
			catch (RecognitionException re)
			{
				this.ReportError(re);
				this.Recover(this.input, re);
			}
			
			finally
			{
			}
			return ;
		}
		
		
		// param_def returns [ParsedAssignment a] : name= ( ID | PATH ) '=' value= param_value ';' ;
		[GrammarRule("param_def")]
		private ConfigurationParser.ParsedAssignment param_def()
		{
			ConfigurationParser.ParsedAssignment a = default(ConfigurationParser.ParsedAssignment);
			
			IToken name = default(IToken);
			object value = default(object);
			
			try
			{
				{
					name=(IToken)this.input.LT(1);
					
					if ( ((IIntStream) this.input).LA(1) == 5 || ((IIntStream) this.input).LA(1) == 8 )
					{
						((IIntStream) this.input).Consume();
						this.state.errorRecovery = false;
					}
					else
					{
						MismatchedSetException mse = new MismatchedSetException(null, (IIntStream) this.input);
						throw mse;
					}
					
					this.Match(this.input, 16, Follow._16_in_param_def160);
					this.PushFollow(Follow._param_value_in_param_def162);
					value = this.param_value();
					this.PopFollow();
					
					this.Match(this.input, 15, Follow._15_in_param_def164);
					
					a = new ParsedAssignment((name != null ? name.Text : null), value);
					
				}
				
			}
			
			catch (RecognitionException re)
			{
				this.ReportError(re);
				this.Recover(this.input, re);
			}
			
			finally
			{
			}
			return a;
		}
		
		
		// param_value returns [object a] : ( atom | list );
		[GrammarRule("param_value")]
		private object param_value()
		{
			object a = default(object);
			
			string atom2 = default(string);
			IList<string> list3 = default(IList<string>);
			
			try
			{
				int alt3 = 2;
				int LA3_0 = ((IIntStream) this.input).LA(1);
				
				if ( ((LA3_0 >= ID && LA3_0 <= INTEGER) || (LA3_0 >= REAL && LA3_0 <= STRING)) )
				{
					alt3 = 1;
				}
				else if ( (LA3_0 == 17) )
				{
					alt3 = 2;
				}
				else
				{
					NoViableAltException nvae = new NoViableAltException("", 3, 0, this.input);
					
					throw nvae;
				}
				switch (alt3) 
				{
				case 1:
					{
						this.PushFollow(Follow._atom_in_param_value181);
						atom2 = this.atom();
						this.PopFollow();
						
						a = atom2;
						
					}
					break;
				case 2:
					{
						this.PushFollow(Follow._list_in_param_value194);
						list3 = this.list();
						this.PopFollow();
						
						a = list3;
						
					}
					break;
				
				}
				
			}
				
			catch (RecognitionException re)
			{
				this.ReportError(re);
				this.Recover(this.input, re);
			}
			
			finally
			{
			}
			return a;
		}
		
		
		// atom returns [string a] : ( STRING | INTEGER | REAL | ID );
		[GrammarRule("atom")]
		private string atom()
		{
			string a = default(string);
			
			IToken STRING4 = default(IToken);
			IToken INTEGER5 = default(IToken);
			IToken REAL6 = default(IToken);
			IToken ID7 = default(IToken);
			
			try
			{
				int alt4 = 4;
				switch (((IIntStream) this.input).LA(1)) 
				{
				case STRING:
					{
						alt4 = 1;
					}
					break;
				case INTEGER:
					{
						alt4 = 2;
					}
					break;
				case REAL:
					{
						alt4 = 3;
					}
					break;
				case ID:
					{
						alt4 = 4;
					}
					break;
				default:
					{
						NoViableAltException nvae = new NoViableAltException("", 4, 0, this.input);
						
						throw nvae;
					}
				
				}
				
				switch (alt4) 
				{
				case 1:
					{
						STRING4=(IToken) this.Match(this.input, STRING, Follow._STRING_in_atom216);
						
						a = UnquoteString((STRING4 != null ? STRING4.Text : null));
						
					}
					break;
				case 2:
					{
						INTEGER5=(IToken) this.Match(this.input, INTEGER, Follow._INTEGER_in_atom229);
						
						a = (INTEGER5 != null ? INTEGER5.Text : null);
						
					}
					break;
				case 3:
					{
						REAL6=(IToken) this.Match(this.input, REAL, Follow._REAL_in_atom241);
						
						a = (REAL6 != null ? REAL6.Text : null);
						
					}
					break;
				case 4:
					{
						ID7=(IToken) this.Match(this.input, ID, Follow._ID_in_atom253);
						
						a = (ID7 != null ? ID7.Text : null);
						
					}
					break;
				
				}
				
			}
				
			catch (RecognitionException re)
			{
				this.ReportError(re);
				this.Recover(this.input, re);
			}
			
			finally
			{
			}
			return a;
		}
		
		
		// list returns [IList<string> a] : ( '{' '}' | '{' a= atom ( ',' a= atom )* '}' );
		[GrammarRule("list")]
		private IList<string> list()
		{
			IList<string> a = default(IList<string>);
			
			string a1 = default(string);
			string a2 = default(string);
			
			try
			{
				int alt6 = 2;
				int LA6_0 = ((IIntStream) this.input).LA(1);
				
				if ( (LA6_0 == 17) )
				{
					int LA6_1 = ((IIntStream) this.input).LA(2);
					
					if ( (LA6_1 == 18) )
					{
						alt6 = 1;
					}
					else if ( ((LA6_1 >= ID && LA6_1 <= INTEGER) || (LA6_1 >= REAL && LA6_1 <= STRING)) )
					{
						alt6 = 2;
					}
					else
					{
						NoViableAltException nvae = new NoViableAltException("", 6, 1, this.input);
						
						throw nvae;
					}
				}
				else
				{
					NoViableAltException nvae = new NoViableAltException("", 6, 0, this.input);
					
					throw nvae;
				}
				switch (alt6) 
				{
				case 1:
					{
						this.Match(this.input, 17, Follow._17_in_list275);
						this.Match(this.input, 18, Follow._18_in_list277);
						
						a = new List<string>();
						
					}
					break;
				case 2:
					{
						this.Match(this.input, 17, Follow._17_in_list330);
						this.PushFollow(Follow._atom_in_list336);
						a1 = this.atom();
						this.PopFollow();
						
						
						a = new List<string>();
						a.Add(a1);
						
						while (true)
						{
							int alt5 = 2;
							int LA5_0 = ((IIntStream) this.input).LA(1);
							
							if ( (LA5_0 == 14) )
							{
								alt5 = 1;
							}
							
							if (alt5 != 1)
							{
								break;
							}
							
							this.Match(this.input, 14, Follow._14_in_list352);
							this.PushFollow(Follow._atom_in_list356);
							a2 = this.atom();
							this.PopFollow();
							
							a.Add(a2);
						}
						
						this.Match(this.input, 18, Follow._18_in_list371);
						
					}
					break;
				
				}
				
			}
				
			catch (RecognitionException re)
			{
				this.ReportError(re);
				this.Recover(this.input, re);
			}
			
			finally
			{
			}
			return a;
		}
		
		
		// config_call returns [ParsedCall a] : name= ID '(' p= config_param ( ',' p= config_param )* ')' ';' ;
		[GrammarRule("config_call")]
		private ConfigurationParser.ParsedCall config_call()
		{
			ConfigurationParser.ParsedCall a = default(ConfigurationParser.ParsedCall);
			
			IToken name = default(IToken);
			ConfigurationParser.ParsedAssignment p = default(ConfigurationParser.ParsedAssignment);
			ConfigurationParser.ParsedAssignment p2 = default(ConfigurationParser.ParsedAssignment);
			
			try
			{
				{
					name=(IToken) this.Match(this.input, ID, Follow._ID_in_config_call387);
					a = new ParsedCall((name != null ? name.Text : null));
					this.Match(this.input, 12, Follow._12_in_config_call399);
					this.PushFollow(Follow._config_param_in_config_call405);
					p = this.config_param();
					this.PopFollow();
					
					a.AddParameter(p);
					
					while (true)
					{
						int alt7 = 2;
						int LA7_0 = ((IIntStream) this.input).LA(1);
						
						if ( (LA7_0 == 14) )
						{
							alt7 = 1;
						}
						
						if (alt7 != 1)
						{
							break;
						}
						
						this.Match(this.input, 14, Follow._14_in_config_call420);
						this.PushFollow(Follow._config_param_in_config_call424);
						p2 = this.config_param();
						this.PopFollow();
						
						a.AddParameter(p2);
					}
					
					this.Match(this.input, 13, Follow._13_in_config_call436);
					this.Match(this.input, 15, Follow._15_in_config_call438);
					
				}
				
			}
			
			catch (RecognitionException re)
			{
				this.ReportError(re);
				this.Recover(this.input, re);
			}
			
			finally
			{
			}
			return a;
		}
		
		
		// config_param returns [ParsedAssignment a] : name= ( ID | PATH ) '=' value= param_value ;
		[GrammarRule("config_param")]
		private ConfigurationParser.ParsedAssignment config_param()
		{
			ConfigurationParser.ParsedAssignment a = default(ConfigurationParser.ParsedAssignment);
			
			IToken name = default(IToken);
			object value = default(object);
			
			try
			{
				{
					name=(IToken)this.input.LT(1);
					
					if ( ((IIntStream) this.input).LA(1) == 5 || ((IIntStream) this.input).LA(1) == 8 )
					{
						((IIntStream) this.input).Consume();
						this.state.errorRecovery = false;
					}
					else
					{
						MismatchedSetException mse = new MismatchedSetException(null, (IIntStream) this.input);
						throw mse;
					}
					
					this.Match(this.input, 16, Follow._16_in_config_param461);
					this.PushFollow(Follow._param_value_in_config_param463);
					value = this.param_value();
					this.PopFollow();
					
					a = new ParsedAssignment((name != null ? name.Text : null), value);
					
				}
				
			}
			
			catch (RecognitionException re)
			{
				this.ReportError(re);
				this.Recover(this.input, re);
			}
			
			finally
			{
			}
			return a;
		}
		
		private static class Follow
		{
			public static readonly BitSet _param_def_in_block67 = new BitSet(new ulong[]{0x0000000000000122UL});
			public static readonly BitSet _config_call_in_block87 = new BitSet(new ulong[]{0x0000000000000022UL});
			public static readonly BitSet _set_in_param_def152 = new BitSet(new ulong[]{0x0000000000010000UL});
			public static readonly BitSet _16_in_param_def160 = new BitSet(new ulong[]{0x0000000000020660UL});
			public static readonly BitSet _param_value_in_param_def162 = new BitSet(new ulong[]{0x0000000000008000UL});
			public static readonly BitSet _15_in_param_def164 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _atom_in_param_value181 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _list_in_param_value194 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _STRING_in_atom216 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _INTEGER_in_atom229 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _REAL_in_atom241 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _ID_in_atom253 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _17_in_list275 = new BitSet(new ulong[]{0x0000000000040000UL});
			public static readonly BitSet _18_in_list277 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _17_in_list330 = new BitSet(new ulong[]{0x0000000000000660UL});
			public static readonly BitSet _atom_in_list336 = new BitSet(new ulong[]{0x0000000000044000UL});
			public static readonly BitSet _14_in_list352 = new BitSet(new ulong[]{0x0000000000000660UL});
			public static readonly BitSet _atom_in_list356 = new BitSet(new ulong[]{0x0000000000044000UL});
			public static readonly BitSet _18_in_list371 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _ID_in_config_call387 = new BitSet(new ulong[]{0x0000000000001000UL});
			public static readonly BitSet _12_in_config_call399 = new BitSet(new ulong[]{0x0000000000000120UL});
			public static readonly BitSet _config_param_in_config_call405 = new BitSet(new ulong[]{0x0000000000006000UL});
			public static readonly BitSet _14_in_config_call420 = new BitSet(new ulong[]{0x0000000000000120UL});
			public static readonly BitSet _config_param_in_config_call424 = new BitSet(new ulong[]{0x0000000000006000UL});
			public static readonly BitSet _13_in_config_call436 = new BitSet(new ulong[]{0x0000000000008000UL});
			public static readonly BitSet _15_in_config_call438 = new BitSet(new ulong[]{0x0000000000000002UL});
			public static readonly BitSet _set_in_config_param455 = new BitSet(new ulong[]{0x0000000000010000UL});
			public static readonly BitSet _16_in_config_param461 = new BitSet(new ulong[]{0x0000000000020660UL});
			public static readonly BitSet _param_value_in_config_param463 = new BitSet(new ulong[]{0x0000000000000002UL});
		}
		
		public static ParsedBlock ParseBlock(System.IO.TextReader reader)
		{
			using (reader)
			{
				var lexer = new ConfigurationLexer(new ANTLRReaderStream(reader));
				var parser = new ConfigurationParser(new CommonTokenStream(lexer));
				try
				{
					parser.block();
					return parser.ParsedConfiguration;
				}
				catch (RecognitionException e)
				{
					throw new ArgumentException(Localization.Format("Not a well-formed configuration block. Parse error: {0}", FormatParseError(e)));
				}
			}
		}
		
		private static string FormatParseError(RecognitionException e)
		{
			var sb = new StringBuilder();
			sb.Append("Line " + e.Line + Resources.ColonWithSpaceStringForDisplay);
			sb.Append(e.Message);
			return sb.ToString();
		}
		
		
		internal readonly static string[] tokenNames = new string[] {
			"<invalid>",
			"<EOR>",
			"<DOWN>",
			"<UP>",
			"DIGIT",
			"ID",
			"INTEGER",
			"LETTER",
			"PATH",
			"REAL",
			"STRING",
			"WHITESPACE",
			"'('",
			"')'",
			"','",
			"';'",
			"'='",
			"'{'",
			"'}'"
		};
		public const int WHITESPACE = 11;
		public const int PATH = 8;
		public const int STRING = 10;
		public const int LETTER = 7;
		public const int ID = 5;
		public const int T__16 = 16;
		public const int T__15 = 15;
		public const int T__18 = 18;
		public const int T__17 = 17;
		public const int DIGIT = 4;
		public const int REAL = 9;
		public const int T__12 = 12;
		public const int T__13 = 13;
		public const int T__14 = 14;
		public const int INTEGER = 6;
		public const int EOF = -1;
		
		
	    
	        public ConfigurationParser(ITokenStream input)
				: this(input, new RecognizerSharedState())
			{
			}
			
		public ConfigurationParser(ITokenStream input, RecognizerSharedState state)
			: base(input, state)
		{
		}
		
		
	override public string[] TokenNames {
				get { return ConfigurationParser.tokenNames; }
			}
		override public string GrammarFileName {
			get { return "C:\\Source\\SVNEU\\gen-main\\EltenoDxp\\src\\Application\\Configurators\\Configuration.g"; }
		}
		
		

	}
	
}

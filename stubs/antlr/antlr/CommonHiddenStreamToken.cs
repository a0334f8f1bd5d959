// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>A CommonToken that also carries links to the hidden tokens around it.</summary>
	public class CommonHiddenStreamToken : CommonToken, IHiddenStreamToken
	{
		/// <summary>Hand this to CharScanner.setTokenCreator so the lexer makes these tokens.</summary>
		public static new readonly TokenCreator Creator = new CommonHiddenStreamTokenCreator();

		protected IHiddenStreamToken hiddenBefore;
		protected IHiddenStreamToken hiddenAfter;

		public CommonHiddenStreamToken()
		{
		}

		public virtual IHiddenStreamToken getHiddenAfter()
		{
			return hiddenAfter;
		}

		public virtual void setHiddenAfter(IHiddenStreamToken t)
		{
			hiddenAfter = t;
		}

		public virtual IHiddenStreamToken getHiddenBefore()
		{
			return hiddenBefore;
		}

		public virtual void setHiddenBefore(IHiddenStreamToken t)
		{
			hiddenBefore = t;
		}

		private sealed class CommonHiddenStreamTokenCreator : TokenCreator
		{
			public override string TokenTypeName
			{
				get { return typeof(CommonHiddenStreamToken).FullName; }
			}

			public override IToken Create()
			{
				return new CommonHiddenStreamToken();
			}
		}
	}
}

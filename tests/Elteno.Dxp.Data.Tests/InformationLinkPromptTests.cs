using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The prompts of an information link's filters, as the prompt dialog fills them and as they
	/// open again with the answers that were kept.
	/// </summary>
	public class InformationLinkPromptTests
	{
		private static PromptDeviceBase Open(PromptDeviceFactoryBase factory, Parameter definition)
		{
			PromptDeviceBase device = factory.NewPromptDevice();
			device.Initialize(null, definition);
			return device;
		}

		/// <summary>
		/// A values filter answered with no values but with nulls asked for opens again as the same
		/// filter on nulls.
		/// </summary>
		[Fact]
		public void AValuesFilterOnNullsOnlyOpensAgainAsAFilter()
		{
			var factory = new ValuesFilterPromptDeviceFactory();
			PromptDeviceBase answered = Open(factory, new Parameter { DataType = ExternalDataType.String });
			answered.IncludeNullCondition = true;
			Parameter kept = new Parameter(answered.GetResult());

			PromptDeviceBase reopened = Open(factory, kept);

			Assert.True(reopened.IsValidFilter);
			Assert.Equal(ValuesFilterPromptDevice.ExpressionIsNull, reopened.GetResult().Expression);
		}

		/// <summary>
		/// A single choice filter with nulls asked for and no value chosen gives its answer, a
		/// filter on nulls with no value, as the prompts after it ask for it.
		/// </summary>
		[Fact]
		public void ASingleChoiceFilterOnNullsWithNoChoiceGivesItsAnswer()
		{
			PromptDeviceBase device = Open(new SingleSelectFilterPromptDeviceFactory(),
				new Parameter { DataType = ExternalDataType.String, Expression = SingleSelectFilterPromptDevice.ExpressionValueIncludeNull });
			Assert.True(device.IsValidFilter);

			Parameter answer = device.GetResult();

			Assert.Null(answer.Value);
			Assert.Equal(SingleSelectFilterPromptDevice.ExpressionValueIncludeNull, answer.Expression);
		}
	}
}

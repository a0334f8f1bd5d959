using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Data.ExternalFunctions;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Tools > Register Data Functions, as its menu item creates the form (FormsMenuItems'
	/// DoRegisterDataFunctions), behind the licence check. The categories' icons are read from the
	/// web client's folder beside the data assembly, where the build puts their placeholders.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class FunctionRegisterFormTests
	{
		/// <summary>The register controls of the function types, as the Forms part registers them as views.</summary>
		private sealed class DataFormsViews : Elteno.Dxp.Application.Extension.AddIn
		{
			protected override void OnGlobalServicesRegistered(ServiceProvider serviceProvider)
			{
				Elteno.Dxp.Forms.Data.DataFormsServiceRegistryExtensions.UseGlobalServices(serviceProvider);
			}
		}

		/// <summary>
		/// The form opens, and its icon drop-down lists the default icon, every built-in category and
		/// the custom icon choice.
		/// </summary>
		[Fact]
		public void RegisterDataFunctions_Open_ListsEveryCategory()
		{
			AnalysisHost.Run(application =>
			{
				using (var form = new FunctionRegisterForm(application))
				{
					Assert.True(form.HasExecutors);
					form.Show();
					System.Windows.Forms.Application.DoEvents();
					var iconComboBox = (ComboBox)typeof(FunctionRegisterForm).GetField("iconComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
					string[] expected = new[] { Properties.Resources.DefaultDataFunctionIconTitle }
						.Concat(DataFunctionCategory.AllBuiltinCategories.Select(category => category.DisplayName))
						.Concat(new[] { Properties.Resources.CustomDataFunctionIconTitle }).ToArray();
					Assert.Equal(expected, iconComboBox.Items.Cast<object>().Select(item => item.ToString()));
					form.Close();
				}
			}, addIns: new IAddIn[] { new DataFormsViews() });
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The forms and user controls whose designer code reads its layout from its resources
	/// (<c>resources.ApplyResources</c>), opened as a person sees them: every visible control lies inside
	/// its parent and over no visible sibling.
	/// </summary>
	public class FormLayoutTests
	{
		/// <summary>The assemblies that hold the forms and dialogs of the client, the automation and the adapters.</summary>
		private static readonly string[] Assemblies =
		{
			"Elteno.Dxp.Forms", "Elteno.Dxp.Forms.Data.Access", "Elteno.Dxp.Loader", "Elteno.Dxp.SetupLauncher",
			"Elteno.Dxp.Automation", "Elteno.Dxp.Automation.Tasks.Views", "Elteno.Dxp.Automation.JobBuilder",
			"Elteno.Dxp.DALDATRO.Tools", "Elteno.Dxp.Forms.Data.Adapters.Netezza", "Elteno.Dxp.Forms.Data.Adapters.Ssas",
			"Elteno.Dxp.Forms.Data.Adapters.Composite", "Elteno.Dxp.Forms.Data.Adapters.Impala",
			"Elteno.Dxp.Forms.Data.Adapters.BigQuery", "Elteno.Dxp.Forms.Data.Adapters.LiveApps",
			"Elteno.Dxp.Forms.Data.Adapters.SparkSql", "Elteno.Dxp.Forms.Data.Adapters.Hortonworks",
			"Elteno.Dxp.Forms.Data.Adapters.Greenplum", "Elteno.Dxp.Forms.Data.Adapters.Sharepoint",
			"Elteno.Dxp.Forms.Data.Adapters.ClouderaHive", "Elteno.Dxp.Forms.Data.Adapters.Teiid",
			"Elteno.Dxp.Forms.Data.Adapters.Salesforce", "Elteno.Dxp.Forms.Data.Adapters.PivotalHd",
			"Elteno.Dxp.Forms.Data.Adapters.SapBw", "Elteno.Dxp.Forms.Data.Adapters.OData",
			"Elteno.Dxp.Forms.Data.Adapters.Essbase", "Elteno.Dxp.Forms.Data.Adapters.Hana",
			"Elteno.Dxp.Forms.Data.Adapters.MySql", "Elteno.Dxp.Forms.Data.Adapters.Oracle",
			"Elteno.Dxp.Forms.Data.Adapters.PostgreSql", "Elteno.Dxp.Forms.Data.Adapters.Redshift",
			"Elteno.Dxp.Forms.Data.Adapters.SqlServer", "Elteno.Dxp.Forms.Data.Adapters.Teradata",
			"Elteno.Dxp.Forms.Data.Adapters.GoogleCommon", "Elteno.Dxp.Forms.SharedComponents"
		};

		/// <summary>
		/// Dialogs that start a background search when they are created (the SQL Server list, which Mono's
		/// client does not implement, and whose failure ends the process).
		/// </summary>
		private static readonly string[] Skipped = { "SqlClientImportDialog" };

		/// <summary>Controls whose children are their own parts, not laid out by a designer.</summary>
		private static bool IsComposite(Control control)
		{
			return control is UpDownBase || control is DataGridView || control is PropertyGrid || control is ListView
				|| control is TreeView || control is TextBoxBase || control is ComboBox || control is ToolStrip
				|| control is DateTimePicker;
		}

		private static readonly FieldInfo ShownField = typeof(Control).GetField("is_visible", BindingFlags.Instance | BindingFlags.NonPublic);

		/// <summary>
		/// Whether the control shows once its form does: the forms are not shown here, because their Load and
		/// Shown handlers need the running client.
		/// </summary>
		private static bool IsShown(Control control)
		{
			return ShownField != null ? (bool)ShownField.GetValue(control) : control.Visible;
		}

		/// <summary>Lays out the control and then each of its children, as showing the form does.</summary>
		private static void LayOut(Control control)
		{
			control.PerformLayout();
			foreach (Control child in control.Controls)
				LayOut(child);
		}

		private static readonly Dictionary<Type, HashSet<string>> Keys = new Dictionary<Type, HashSet<string>>();

		/// <summary>The resource names that the designer code of the type and of its base types reads.</summary>
		private static HashSet<string> DesignerKeys(Type type)
		{
			HashSet<string> keys;
			if (Keys.TryGetValue(type, out keys))
				return keys;
			keys = type.BaseType != null && typeof(Control).IsAssignableFrom(type.BaseType) ? new HashSet<string>(DesignerKeys(type.BaseType)) : new HashSet<string>();
			if (type.Assembly.GetManifestResourceInfo(type.FullName + ".resources") != null)
			{
				ResourceSet set = new ComponentResourceManager(type).GetResourceSet(CultureInfo.InvariantCulture, true, false);
				IDictionaryEnumerator entries = set.GetEnumerator();
				while (entries.MoveNext())
					keys.Add((string)entries.Key);
			}
			Keys[type] = keys;
			return keys;
		}

		/// <summary>
		/// Looks at the children that the designer resources place (<paramref name="keys"/>: those of the
		/// nearest form or user control), and at their children in turn.
		/// </summary>
		private static void Check(Control parent, HashSet<string> keys, string path, List<string> faults)
		{
			// A parent sized to nothing (a table row a control hides at zero height) shows none of its children.
			if (IsComposite(parent) || parent.ClientSize.Width == 0 || parent.ClientSize.Height == 0)
				return;
			var placed = parent.Controls.Cast<Control>().Where(c => IsShown(c)
				&& (keys.Contains(c.Name + ".Location") || keys.Contains(c.Name + ".Size"))).ToList();
			Rectangle area = parent.ClientRectangle;
			bool scrolls = parent is ScrollableControl scrollable && scrollable.AutoScroll;
			foreach (Control child in parent.Controls.Cast<Control>().Where(IsShown))
			{
				string name = path + "/" + (string.IsNullOrEmpty(child.Name) ? child.GetType().Name : child.Name);
				if (placed.Contains(child) && !scrolls && !(parent is TabControl) && !area.Contains(child.Bounds))
					faults.Add(name + " " + child.Bounds + " outside its parent " + area);
				bool own = child is UserControl || child is Form;
				Check(child, own ? DesignerKeys(child.GetType()) : keys, name, faults);
			}
			if (parent is TabControl)
				return;
			for (int i = 0; i < placed.Count; i++)
				for (int j = i + 1; j < placed.Count; j++)
				{
					Rectangle overlap = Rectangle.Intersect(placed[i].Bounds, placed[j].Bounds);
					if (overlap.Width > 0 && overlap.Height > 0)
						faults.Add(path + ": " + placed[i].Name + " " + placed[i].Bounds + " overlaps " + placed[j].Name + " " + placed[j].Bounds);
				}
		}

		/// <summary>
		/// Creates the control through its parameterless constructor, or else through the constructor with the
		/// fewest parameters, given their defaults; null when the control needs what only the running client has.
		/// A control whose designer code throws (its resources missing, or a fault raised in an
		/// <c>InitializeComponent</c>) is a fault.
		/// </summary>
		private static Control Create(Type type, List<string> faults)
		{
			ConstructorInfo constructor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
			if (constructor == null)
				return null;
			object[] arguments = constructor.GetParameters()
				.Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
			// Made first and then constructed, so that one whose constructor fails is not finalized later.
			var control = (Control)FormatterServices.GetUninitializedObject(type);
			try
			{
				constructor.Invoke(control, arguments);
				return control;
			}
			catch (TargetInvocationException e)
			{
				GC.SuppressFinalize(control);
				Exception fault = e.InnerException;
				if (fault is MissingManifestResourceException || (fault.StackTrace ?? "").Contains(".InitializeComponent"))
					faults.Add(type.FullName + " cannot open: " + fault);
				return null;
			}
		}

		/// <summary>
		/// Each designer form and user control of the client opens without a fault in its designer code, and one
		/// whose designer reads its layout from its resources with no visible control outside its parent or over
		/// a visible sibling.
		/// </summary>
		[Fact]
		public void DesignerForms_HaveNoControlOutsideItsParentOrOverASibling()
		{
			var faults = new List<string>();
			var opened = new List<string>();
			foreach (string assemblyName in Assemblies)
			{
				Assembly assembly = Assembly.Load(assemblyName);
				var resources = new HashSet<string>(assembly.GetManifestResourceNames());
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (Type type in types.Where(t => typeof(Control).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
					&& t.GetMethod("InitializeComponent", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) != null
					&& !Skipped.Contains(t.Name)).OrderBy(t => t.FullName))
				{
					Control control = Create(type, faults);
					if (control == null)
						continue;
					try
					{
						LayOut(control);
						opened.Add(type.FullName);
						if (resources.Contains(type.FullName + ".resources"))
							Check(control, DesignerKeys(type), type.Name, faults);
					}
					finally
					{
						try
						{
							control.Dispose();
						}
						catch (Exception)
						{
							// Some dispose what only the running client sets up; the layout was looked at.
						}
						GC.SuppressFinalize(control);
					}
				}
			}
			Assert.Contains("Elteno.Dxp.Loader.EditServerForm", opened);
			Assert.True(faults.Count == 0, string.Join(Environment.NewLine, faults));
		}
	}
}

/*
 * Keeps the controls of a box plot appearance page and the plot's own settings in step in both
 * directions. The constructor registers a handler on the plot's appearance trigger that calls
 * UpdateControls, and OnUpdateControls copies the plot's values into the controls. Each control's
 * event handler writes back to the plot but returns early while IsUpdating is true, so a refresh
 * does not echo values back into the plot. Track bar drags go through sticky transactions keyed by
 * a GUID that is renewed whenever a track bar gains focus. The transparency slider is handled by a
 * separate synchronizer that the page disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Property page Form for changing the visual appearance properties of the Boxplot visualization underlying the plot provided in the constructor.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class BoxPlotAppearancePropertyPage : PropertyPage
	{
		private readonly Elteno.Dxp.Application.Visuals.BoxPlot plot;
		/// <summary>
		/// Jitter that maps to the jitter track bar's full range; with the designer's range of 0 to
		/// 1000, a jitter of 0.25 maps to 500.
		/// </summary>
		private double maxJitter = 0.5;
		private readonly System.IDisposable transparencyHandler;
		/// <summary>
		/// Key passed to ExecuteStickyTransaction; it is Guid.Empty until a track bar is first
		/// entered, and each Scroll event after that shares the key until focus moves to a track
		/// bar again.
		/// </summary>
		private Guid stickyGuid;

		private BoxPlotAppearancePropertyPage()
		{
			// Do not permit PropertyPage subclass to be instantiated with this constructor.
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BoxPlotAppearancePropertyPage"/> class.
		/// </summary>
		/// <param name="plot">Boxplot to show properties for. Can not be <code>null</code>.</param>
		/// <param name="topicId">The ID of the help topic for this property page.</param>
		public BoxPlotAppearancePropertyPage(Elteno.Dxp.Application.Visuals.BoxPlot plot, string topicId)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("Boxplot", plot);
			this.plot = plot;
			this.stickyGuid = Guid.Empty;

			InitializeComponent();

			// Registered before the controls are filled, so any later change to the plot's
			// appearance refreshes the page.
			EventManager.AddEventHandler(delegate
			{
				this.UpdateControls();
			}, plot.AppearanceTrigger);

			// Setup the Alpha level combo box
			List<double> levels = new List<double> { 0.01, 0.05, 0.1 };
			// List.Contains compares exactly, so a current level such as 0.2 is placed first,
			// giving 0.2, 0.01, 0.05, 0.1 and then the "other" entry.
			if (!levels.Contains(plot.ComparisonCircles.AlphaLevel))
			{
				levels.Insert(0, plot.ComparisonCircles.AlphaLevel);
			}
			for (int i = 0; i < levels.Count; i++)
			{
				AlphaLevelComboBox.Items.Add(levels[i]);
			}

			// The "other" entry must stay last, because SelectedAlphaLevel treats the last index
			// as "ask the user".
			AlphaLevelComboBox.Items.Add(Resources.BoxPlotAlphaLevelOther);
			AlphaLevelComboBox.SelectedIndex = 0;

			// Created after InitializeComponent because it needs transparencyTrackBar to exist.
			transparencyHandler = new VisualizationTransparencyTrackBarValueSynchronizer(plot, transparencyTrackBar);
			UpdateControls();
		}

		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (transparencyHandler != null)
				{
					transparencyHandler.Dispose();
				}

				if (components != null)
				{
					components.Dispose();
					components = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates this Form's controls to display the current property values.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			xJitteringTrackBar.Value = JitterValueToTrackBarValue(plot.XJitter, xJitteringTrackBar);
			widthTrackBarBox.Value = (int)plot.BoxWidth;
			markerSizeTrackBar.Value = (int)plot.MarkerSize;
			showDistributionCheckBox.Checked = plot.ShowDistribution;
			showConfidenceIntervalCheckBox.Checked = plot.Show95PercentConfidenceInterval;
			relativeScaleCheckBox.Checked = plot.UseRelativeScale;
			showGridlinesCheckBox.Checked = plot.Table.ShowGridlines;
			// Configuration for the "Comparison circles" tools
			ShowComparisonCirclescheckBox.Checked = plot.ComparisonCircles.Visible;
			SelectedAlphaLevel = plot.ComparisonCircles.AlphaLevel;
			AlphaLevelComboBox.Enabled = plot.ComparisonCircles.Visible;
			useSeparateColorForMarkedItems.Checked = plot.UseSeparateColorForMarkedItems;
		}

		/// <summary>
		/// Scales the jitter by range over maxJitter, rounds it, and clamps it to the track bar's
		/// range; with Minimum 0 and Maximum 1000, 0.1 gives 200 and 0.7 gives 1400, clamped to
		/// 1000.
		/// </summary>
		private int JitterValueToTrackBarValue(double size, TrackBar trackBar)
		{
			return Math.Min(Math.Max((int)Math.Round(((trackBar.Maximum - trackBar.Minimum) * size / maxJitter) + trackBar.Minimum),
										 trackBar.Minimum), trackBar.Maximum);
		}

		/// <summary>
		/// Inverse of JitterValueToTrackBarValue without clamping and without subtracting Minimum;
		/// with Minimum 0, a value of 200 gives 0.1.
		/// </summary>
		private double TrackBarValueToJitterValue(TrackBar trackBar)
		{
			return (trackBar.Value * maxJitter) / (trackBar.Maximum - trackBar.Minimum);
		}

		/// <summary>
		/// Reads -1 when the last ("other") entry is selected, or the selected double otherwise.
		/// Setting it selects a matching item, or inserts the value at the top and selects it.
		/// </summary>
		private double SelectedAlphaLevel
		{
			get
			{
				if (AlphaLevelComboBox.SelectedIndex == (AlphaLevelComboBox.Items.Count - 1))
					return -1;
				else
					return (double)AlphaLevelComboBox.SelectedItem;
			}
			set
			{
				if (AlphaLevelComboBox.Items.Contains(value))
					AlphaLevelComboBox.SelectedItem = value;
				else
				{
					AlphaLevelComboBox.Items.Insert(0, value);
					AlphaLevelComboBox.SelectedIndex = 0;
				}
			}
		}

		private void trackBar_Enter(object sender, EventArgs e)
		{
			// A fresh key means a new drag starts a new sticky transaction rather than joining the
			// previous one.
			stickyGuid = Guid.NewGuid();
		}

		private void xJitteringTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			plot.Transactions.ExecuteStickyTransaction(stickyGuid,
				delegate
				{
					double xJitter = TrackBarValueToJitterValue(xJitteringTrackBar);
					plot.XJitter = xJitter;
				});
		}

		private void widthTrackBarBox_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// Skips the transaction when the value did not change.
			if (plot.BoxWidth != widthTrackBarBox.Value)
			{
				plot.Transactions.ExecuteStickyTransaction(stickyGuid,
				delegate
					{
						plot.BoxWidth = widthTrackBarBox.Value;
					});
			}
		}

		private void markerSizeTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			if (plot.MarkerSize != markerSizeTrackBar.Value)
			{
				plot.Transactions.ExecuteStickyTransaction(stickyGuid,
				delegate
					{
						plot.MarkerSize = markerSizeTrackBar.Value;
					});
			}
		}

		private void showDistributionCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			if (plot.ShowDistribution != showDistributionCheckBox.Checked)
			{
				plot.ShowDistribution = showDistributionCheckBox.Checked;
			}
		}

		private void showConfidenceIntervalCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			plot.Show95PercentConfidenceInterval = showConfidenceIntervalCheckBox.Checked;
		}

		private void showGridlinesCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			plot.Table.ShowGridlines = showGridlinesCheckBox.Checked;
		}

		private void relativeScaleCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			plot.UseRelativeScale = relativeScaleCheckBox.Checked;
		}

		private void ShowComparisonCirclescheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			plot.ComparisonCircles.Visible = ShowComparisonCirclescheckBox.Checked;
			// Keeps the combo box enabled only while comparison circles are shown, matching
			// OnUpdateControls.
			AlphaLevelComboBox.Enabled = ShowComparisonCirclescheckBox.Checked;
		}

		private void AlphaLevelComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			// While circles are hidden, a change of selection touches only the combo box and not
			// the plot.
			if (ShowComparisonCirclescheckBox.Checked)
			{
				if (SelectedAlphaLevel != -1)
					plot.ComparisonCircles.AlphaLevel = SelectedAlphaLevel;
				else
				{
					// The "other" entry opens a dialog seeded with the current level. OK selects
					// the entered level (inserting it if new) and applies it; cancel reselects the
					// level the plot already has.
					AlphaLevelDialog alphaLevelDialog = new AlphaLevelDialog(plot.ComparisonCircles.AlphaLevel);

					if (alphaLevelDialog.ShowDialog(this) == DialogResult.OK)
					{
						SelectedAlphaLevel = alphaLevelDialog.AlphaLevel;
						plot.ComparisonCircles.AlphaLevel = alphaLevelDialog.AlphaLevel;
					}
					else
						SelectedAlphaLevel = plot.ComparisonCircles.AlphaLevel;
				}
			}
		}

		private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
		}
	}
}

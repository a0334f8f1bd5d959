namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets {
  partial class TopCategorySnippetControl {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TopCategorySnippetControl));
      this.columnLabel = new System.Windows.Forms.Label();
      this.categoryColumnButton = new System.Windows.Forms.Button();
      this.aggregationLabel = new System.Windows.Forms.Label();
      this.aggregationMethodButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // columnLabel
      // 
      resources.ApplyResources(this.columnLabel, "columnLabel");
      this.columnLabel.Name = "columnLabel";
      // 
      // categoryColumnButton
      // 
      this.categoryColumnButton.AutoEllipsis = true;
      this.categoryColumnButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
      resources.ApplyResources(this.categoryColumnButton, "categoryColumnButton");
      this.categoryColumnButton.Name = "categoryColumnButton";
      this.categoryColumnButton.UseVisualStyleBackColor = true;
      this.categoryColumnButton.Click += new System.EventHandler(this.CategoryColumnButtonClick);
      // 
      // aggregationLabel
      // 
      resources.ApplyResources(this.aggregationLabel, "aggregationLabel");
      this.aggregationLabel.Name = "aggregationLabel";
      // 
      // aggregationMethodButton
      // 
      this.aggregationMethodButton.AutoEllipsis = true;
      this.aggregationMethodButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
      resources.ApplyResources(this.aggregationMethodButton, "aggregationMethodButton");
      this.aggregationMethodButton.Name = "aggregationMethodButton";
      this.aggregationMethodButton.UseVisualStyleBackColor = true;
      this.aggregationMethodButton.Click += new System.EventHandler(this.AggregationMethodButtonClick);
      // 
      // TopCategorySnippetControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.aggregationMethodButton);
      this.Controls.Add(this.aggregationLabel);
      this.Controls.Add(this.categoryColumnButton);
      this.Controls.Add(this.columnLabel);
      this.Name = "TopCategorySnippetControl";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Label columnLabel;
    private System.Windows.Forms.Button categoryColumnButton;
    private System.Windows.Forms.Label aggregationLabel;
    private System.Windows.Forms.Button aggregationMethodButton;
  }
}

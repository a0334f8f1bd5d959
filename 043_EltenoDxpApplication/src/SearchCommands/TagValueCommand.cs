/*
 * Builds search commands that attach a single tag value to the rows of the document's active
 * marking. GetAllTagValueCommands returns commands only when there is an active data table and an
 * active marking that may hold a valid selection. It makes one command for each defined tag of
 * each string column of tags type. Invoke resolves the column through its handle. If the tag
 * overlaps tags already on the marked rows, it may prompt whether to attach the tag to all rows.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.SearchCommands
{
  internal class TagValueCommand : SearchableCommand
  {
    /// <summary>
    /// The column can disappear after the command is built; Node then returns null and Invoke does
    /// nothing.
    /// </summary>
    private readonly DocumentNodeHandle<DataColumn> dataColumnHandle;
    private readonly string tag;

    /// <summary>
    /// The display name is the column name, " - ", then the tag formatted by the column's
    /// formatter, for example "Tags - x".
    /// </summary>
    public TagValueCommand(DataColumn dc, string tag)
      : base(dc.Name + " - " + dc.Properties.Formatter.Format(tag))
    {
      this.dataColumnHandle = new DocumentNodeHandle<DataColumn>(dc);
      this.tag = tag;
    }

    public override string Category
    {
      get
      {
        return SearchableCommandCategory.Tags;
      }
    }

    public override void Invoke(IServiceProvider serviceProvider)
    {
      var tagsColumn = dataColumnHandle.Node;
      if (tagsColumn == null)
        return;

      var document = tagsColumn.Context.GetAncestor<Document>();
      var markingSelection = document.ActiveMarkingSelectionReference;
      var tagColumn = tagsColumn.As<TagsColumn>();
      // When the tag overlaps existing tags, AttachToAllRows defaults to true. The prompt can
      // change it, and Cancel aborts without attaching. If prompting is not allowed, the default
      // is used.
      if (tagColumn.IntersectsExistingTags(tag, markingSelection))
      {
        var attachTagModel = new AttachTagModel {AttachToAllRows = true};
        var promptService = document.Context.GetService<PromptService>();
        if (promptService.IsPromptingAllowed && promptService.Prompt(attachTagModel) == PromptResult.Cancel)
        {
          return;
        }
        tagColumn.AttachTagToRows(tag, markingSelection, attachTagModel.AttachToAllRows);
      }
      else
      {
        //Always attach to all rows since we're doing the selection here and no selection will uncheck tag in the UI.
        tagColumn.AttachTagToRows(tag, markingSelection, true);
      }
    }

    /// <summary>
    /// Gets the tag value commands for the tag columns of the active data table.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <returns>The commands.</returns>
    public static IList<SearchableCommand> GetAllTagValueCommands(Document document)
    {
      var results = new List<SearchableCommand>();
      if (document == null)
      {
        return results;
      }
      var dataTable = document.ActiveDataTableReference;
      if (dataTable == null)
      {
        return results;
      }
      var markingSelection = document.ActiveMarkingSelectionReference;
      if (markingSelection == null)
      {
        return results;
      }
      if (!markingSelection.MayHaveValidSelection(dataTable))
      {
        return results;
      }

      // Only string columns whose column type is Tags qualify; their TagValues supply one command
      // per tag.
      foreach (var dc in dataTable.Columns.FindAll(column => Equals(column.Properties.DataType, DataType.String) && column.Properties.ColumnType == DataColumnType.Tags))
      {
        // Checks for cancellation once per column, so listing many tag columns can be cancelled.
        ProgressService.CurrentProgress.CheckCancel();
        foreach (var definedTag in dc.As<TagsColumn>().TagValues)
        {
          results.Add(new TagValueCommand(dc, definedTag));
        }
      }
      return results;
    }
  }
}

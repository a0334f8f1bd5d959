/*
 * Holds the fixed interaction and layout switches of a table layout: every value is set once
 * through the constructor's optional parameters and exposed through privately set properties.
 * TableLayoutInternal reads RepeatRowHeaders and RepeatColumnHeaders to decide which headers are
 * frozen, and MaxColumnWidth to cap column widths when building its offsets.
 */
namespace Elteno.Dxp.Application.Visuals.Tables
{
    class TableLayoutOptions
    {
        /// <summary>
        /// Defaults allow marking, highlighting, header moves, column resizing, resize-to-fit and
        /// frozen-column interaction, repeat both header kinds and snap to rows; row resizing,
        /// frozen-row resizing, right-click indication and value replacement are off, and selection
        /// indication is None.
        /// </summary>
        public TableLayoutOptions(TableLayoutInternal.TableSelectionIndicationMode selectionIndicationMode =
                                      TableLayoutInternal.TableSelectionIndicationMode.None,
                                  bool allowMoveHeaders = true,
                                  bool allowMarking = true,
                                  bool allowHighlight = true,
                                  bool allowResizeColumns = true,
                                  bool allowResizeToFit = true,
                                  bool allowResizeFrozenRows = false,
                                  bool allowResizeRows = false,
                                  bool allowFrozenColumnsInteraction = true,
                                  bool allowRightClickIndication = false,
                                  bool repeatColumnHeaders = true,
                                  bool repeatRowHeaders = true,
                                  bool snapToRow = true,
                                  int maxColumnWidth = TableLayoutInternal.MaxColumnWidth,
                                  bool allowReplaceValues = false)
        {
            AllowResizeToFit = allowResizeToFit;
            AllowResizeColumns = allowResizeColumns;
            AllowFrozenColumnsInteraction = allowFrozenColumnsInteraction;
            AllowResizeFrozenRows = allowResizeFrozenRows;
            AllowHighlight = allowHighlight;
            AllowMarking = allowMarking;
            AllowMoveHeaders = allowMoveHeaders;
            AllowRightClickIndication = allowRightClickIndication;
            RepeatColumnHeaders = repeatColumnHeaders;
            RepeatRowHeaders = repeatRowHeaders;
            AllowReplaceValues = allowReplaceValues;
            AllowResizeRows = allowResizeRows;
            SelectionIndicationMode = selectionIndicationMode;
            SnapToRow = snapToRow;
            MaxColumnWidth = maxColumnWidth;
        }

        /// <summary>
        /// Upper cap applied to each model column width; defaults to
        /// TableLayoutInternal.MaxColumnWidth.
        /// </summary>
        public int MaxColumnWidth { get; private set; }

        public bool AllowResizeColumns { get; private set; }

        public bool AllowHighlight { get; private set; }

        public bool AllowMarking { get; private set; }

        public bool AllowMoveHeaders { get; private set; }

        public bool AllowResizeFrozenRows { get; private set; }

        public bool AllowResizeRows { get; private set; }

        public bool AllowRightClickIndication { get; private set; }

        /// <summary>
        /// When true, header rows count as frozen rows in TableLayoutInternal.
        /// </summary>
        public bool RepeatColumnHeaders { get; private set; }

        /// <summary>
        /// When true, header columns count as frozen columns in TableLayoutInternal.
        /// </summary>
        public bool RepeatRowHeaders { get; private set; }

        public bool AllowReplaceValues { get; private set; }

        public bool AllowResizeToFit { get; private set; }

        public bool AllowFrozenColumnsInteraction { get; private set; }

        public bool SnapToRow { get; private set; }

        public TableLayoutInternal.TableSelectionIndicationMode SelectionIndicationMode { get; private set; }
    }
}

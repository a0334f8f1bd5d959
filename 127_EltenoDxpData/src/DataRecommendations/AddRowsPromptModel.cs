/*
 * Holds what the add-rows prompt needs: a title, the original and added views, the current
 * AddRowsSettings, the session and method registry, and the value that marks new rows in the
 * origin column. It can be built from an AddRowsAction, where the caller passes the marker value.
 * It can also be built from an existing AddRowsColumnProducer, where the marker is the default
 * resource text and the session and registry come from the data manager's services.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;

namespace Elteno.Dxp.Data.DataRecommendations;

internal sealed class AddRowsPromptModel : DataRecommendationPromptModel {
    private readonly string originNewRowsValue;
    private AddRowsSettings settings;
    private readonly CxxSession session;
    private readonly GlobalMethodRegistry globalMethodRegistry;
    private readonly string dialogTitle;

    public AddRowsPromptModel(AddRowsAction outputAction, CxxViewResult originalView, CxxViewResult addedView, DataManager dataManager, string dialogTitle, string originNewRowsValue)
        : this (dialogTitle, dataManager, outputAction.Settings, originNewRowsValue, originalView, addedView, outputAction.Session, outputAction.GlobalMethodRegistry) {
    }

    /// <summary>
    /// Both views are taken from the producer's original and added data.
    /// </summary>
    public AddRowsPromptModel(AddRowsColumnProducer producer, DataManager dataManager, string dialogTitle)
        : this(dialogTitle, dataManager, producer.Settings, Elteno.Dxp.Data.Properties.Resources.AddRowsDefaultNewValue, producer.OriginalData.GetViewResult(), producer.AddedData.GetViewResult(), dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<GlobalMethodRegistry>()) {
    }

    private AddRowsPromptModel(string dialogTitle, DataManager dataManager, AddRowsSettings settings, string originNewRowsValue, CxxViewResult originalView, CxxViewResult addedView, CxxSession session, GlobalMethodRegistry globalMethodRegistry)
        : base (dataManager, originalView, addedView) {
        this.dialogTitle = dialogTitle;
        this.settings = settings;
        this.session = session;
        this.globalMethodRegistry = globalMethodRegistry;
        this.originNewRowsValue = originNewRowsValue;
    }

    public string DialogTitle => dialogTitle;

    /// <summary>
    /// The only mutable state here; AddRowsAction.CloneWithNewSettings reads it back to build the
    /// edited action.
    /// </summary>
    public AddRowsSettings Settings {
        get => settings;
        set => settings = value;
    }

    public GlobalMethodRegistry GlobalMethodRegistry => globalMethodRegistry;

    public CxxSession Session => session;

    public string OriginNewRowsValue => originNewRowsValue;
}

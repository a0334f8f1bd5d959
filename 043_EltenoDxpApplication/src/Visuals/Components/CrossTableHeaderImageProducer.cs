/*
 * Decides whether a cross table header value is drawn as an image or as transformed text through
 * the axis's value renderer, and produces that image, text or tooltip. Create runs the checks in
 * IsText and returns null when the header is plain text with no transform, so a caller gets a
 * producer only when rendering work exists. PostImageWorkItem hands the rendering to a factory
 * taken from a shared ImageFactoryManager. Each Get...Synchronously method instead builds its own
 * ImageFactory, waits for it, reads the result and disposes the factory. Both paths map the
 * hierarchy level to an axis expression, whose display name selects the label's renderer settings.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components;

internal sealed class CrossTableHeaderImageProducer
{
    private readonly int hierarchyLevel;
    private readonly DataValue dataValue;
    private readonly string formattedValue;
    private readonly IImageAxis imageAxis;
    private readonly Size size;
    private readonly Box box;
    /// <summary>
    /// True when IsText judged the header as text; together with containsVirtualTransform it picks
    /// between image rendering and a text transform.
    /// </summary>
    private readonly bool isText;
    private readonly bool containsVirtualTransform;

    private CrossTableHeaderImageProducer
        (bool isText, bool containsVirtualTransform, int hierarchyLevel,
            DataValue dataValue, string formattedValue, IImageAxis imageAxis, Size size, Box box)
    {
        this.box = box;
        this.size = size;
        this.imageAxis = imageAxis;
        this.formattedValue = formattedValue;
        this.dataValue = dataValue;
        this.hierarchyLevel = hierarchyLevel;
        this.isText = isText;
        this.containsVirtualTransform = containsVirtualTransform;
    }

    public static CrossTableHeaderImageProducer Create(int hierarchyLevel, DataValue dataValue,
        string formattedValue, IImageAxis imageAxis, Size size, Box box)
    {
        // A missing or null-valued data value has nothing to render, so no producer is made.
        if (dataValue == null || dataValue.IsNullValue)
            return null;

        var isText = IsText(hierarchyLevel, imageAxis, out var containsVirtualTransform);
        // Example: isText true with no transform gives null, so the formatted text is shown as is;
        // isText true with a transform gives a producer where CanHaveTextTransform is true; isText
        // false gives one where CanHaveImage is true.
        if (isText && !containsVirtualTransform)
            return null;

        return new CrossTableHeaderImageProducer(isText, containsVirtualTransform, hierarchyLevel, dataValue,
            formattedValue, imageAxis, size, box);
    }

    private AsyncValueRendererResult CreateRendererResult(out ImageFactory imageFactory)
    {
        return CreateRendererResult(isText, containsVirtualTransform, hierarchyLevel, dataValue, formattedValue,
            imageAxis, size, box, out imageFactory);
    }

    /// <summary>
    /// These two flags can never both be true, since one needs isText false and the other needs
    /// isText true.
    /// </summary>
    public bool CanHaveImage => !isText;
    public bool CanHaveTextTransform => containsVirtualTransform && isText;

    public void PostImageWorkItem(ImageFactoryManager imageFactoryManager)
    {
        // Nothing is queued when neither an image nor a text transform applies, or when the value
        // is null.
        if (!CanHaveImage && !CanHaveTextTransform) return;
        if (dataValue == null || dataValue.IsNullValue) return;

        var valueRendererSettings = imageAxis.Labels.DataValueProperties(hierarchyLevel);
        // Rendering uses the manager's factory for this axis's renderer settings; if the manager
        // has none, the work item is not posted.
        if (!TryGetImageFactory(imageAxis, hierarchyLevel, imageFactoryManager, out var imageFactory))
            return;

        imageFactory.CreateRendererResult(size.Width, size.Height, valueRendererSettings, dataValue, formattedValue,
            box.GetImageScaleFactor());
    }

    public SfImage GetImageSynchronously()
    {
        var rendererResult = CreateRendererResult(out var imageFactory);
        // A using statement accepts a null factory and then skips disposal, so the null check
        // inside is still needed.
        using (imageFactory)
        {
            if (imageFactory != null && rendererResult != null)
            {
                // Blocks until the factory's pending rendering finishes, so the result read next
                // is complete.
                imageFactory.WaitAllCaution();
                return rendererResult.GetResultImage(box);
            }
        }
        // Null means no image could be produced, for example when the header is treated as plain
        // text.
        return null;
    }

    public string GetTextSynchronously()
    {
        var rendererResult = CreateRendererResult(out var imageFactory);
        using (imageFactory)
        {
            if (imageFactory != null && rendererResult != null)
            {
                imageFactory.WaitAllCaution();
                return rendererResult.GetResultText();
            }
        }

        // An empty string, not null, is returned when no renderer result exists; the tooltip
        // method does the same.
        return string.Empty;
    }

    public string GetTooltipSynchronously()
    {
        var rendererResult = CreateRendererResult(out var imageFactory);
        using (imageFactory)
        {
            if (imageFactory != null && rendererResult != null)
            {
                imageFactory.WaitAllCaution();
                return rendererResult.GetTooltipText(true);
            }
        }

        return string.Empty;
    }

    private static bool TryGetImageFactory(IImageAxis imageAxis, int hierarchyLevel,
        ImageFactoryManager imageFactoryManager, out ImageFactory imageFactory)
    {
        var table = imageAxis.Context.GetService<VisualizationData>().DataTableReference;
        // The level is mapped to an axis expression index; that expression's display name keys the
        // label settings holding the renderer settings.
        imageAxis.PlotExpression.TryMapAxisHierarchyLevelToAxisExpressionIndex(table, hierarchyLevel,
            out var axisExpressionIndex);
        var axisExpression = imageAxis.PlotExpression.AxisExpressions[axisExpressionIndex];
        var axisName = axisExpression.GetDisplayName();
        var rendererSettings = imageAxis.Labels[axisName].RendererSettings;

        if (imageFactoryManager.TryGetImageFactory(rendererSettings, out imageFactory))
            return true;
        imageFactory = null;
        return false;
    }

    private static AsyncValueRendererResult CreateRendererResult
        (bool isText, bool containsVirtualTransform, int hierarchyLevel, DataValue dataValue,
            string formattedValue, IImageAxis imageAxis, Size size, Box box, out ImageFactory imageFactory)
    {
        var isImage = !isText;
        var isVirtualText = containsVirtualTransform && isText;
        AsyncValueRendererResult rendererResult = null;
        imageFactory = null;
        if (isImage || isVirtualText)
        {
            // Each synchronous call gets a new factory with a capacity of 10000, which the caller
            // disposes.
            imageFactory = CreateImageFactory(imageAxis, hierarchyLevel);
            if (dataValue != null)
            {
                var valueRendererSettings = imageAxis.Labels.DataValueProperties(hierarchyLevel);
                rendererResult = imageFactory.CreateRendererResult(size.Width, size.Height, valueRendererSettings,
                    dataValue, formattedValue, box.GetImageScaleFactor());
            }
        }

        return rendererResult;
    }

    private static ImageFactory CreateImageFactory(IImageAxis imageAxis, int hierarchyLevel)
    {
        var table = imageAxis.Context.GetService<VisualizationData>().DataTableReference;
        imageAxis.PlotExpression.TryMapAxisHierarchyLevelToAxisExpressionIndex(table, hierarchyLevel,
            out var axisExpressionIndex);
        var axisExpression = imageAxis.PlotExpression.AxisExpressions[axisExpressionIndex];
        var axisName = axisExpression.GetDisplayName();

        // Create an image factory... use a high maximum just to be safe... the number
        // of images is bounded anyway
        return new ImageFactory(imageAxis.Labels[axisName].RendererSettings, 10000);
    }

    private static bool IsText(int hierarchyLevel, IImageAxis imageAxis, out bool containsTransform)
    {
        // Any early exit below returns true, meaning plain text: no axis, no non-default
        // renderers, no axis expressions, a level that does not map, a pruned level, date-time
        // binning, or no settings for this axis.
        containsTransform = false;
        if (imageAxis == null)
            return true;
        if (imageAxis.Labels.AllNonDefaultValueRenderers().Count == 0)
            return true;
        var axisExpressions = imageAxis.PlotExpression.AxisExpressions;
        if (axisExpressions.Count == 0)
            return true;
        var dataTable = imageAxis.Context.GetService<VisualizationData>().DataTableReference;
        if (!imageAxis.PlotExpression
                .TryMapAxisHierarchyLevelToAxisExpressionIndex(dataTable, hierarchyLevel, out var axisExpressionIndex))
            return true;
        if (axisExpressions[axisExpressionIndex].IsSimplePrunedHierarchyLevel)
            return true;
        if (axisExpressions[axisExpressionIndex].IsBinByDateTime)
            return true;
        var axisName = imageAxis.PlotExpression.AxisExpressions[axisExpressionIndex].GetDisplayName();
        if (!imageAxis.Labels.ContainsLevelSettings(axisName))
            return true;
        var labels = imageAxis.Labels[axisName];
        // Virtual settings with a column producer set the transform flag. The result stays text
        // only when the inner renderer is the default one; any other inner renderer makes it an
        // image.
        if (labels.RendererSettings is VirtualValueRendererSettings settings)
        {
            if (settings.VirtualColumnProducer == null)
                return true;
            containsTransform = true;
            return settings.ValueRenderer is DefaultValueRendererSettings;
        }

        // Without a virtual renderer, only the default renderer means text; any other renderer
        // means an image.
        return labels.RendererSettings is DefaultValueRendererSettings;
    }
}

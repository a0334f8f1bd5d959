/*
 * Exposes a visualization's collection of action triggers as a settings object for a properties
 * panel, and applies edits from that panel back to the collection. Get turns each trigger into an
 * instance entry whose merge key is the trigger's document node id as text. Set finds existing
 * triggers by that same key before changing them. Set may first append a new floating-button
 * trigger, then applies each entry's changes to display type, attached action, removal and
 * position. GetOnChangeTrigger names the model changes after which the settings must be read
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.ActionControl
{
    /// <summary>
    /// Configurable property to manage action controls on a visualization.
    /// </summary>
    internal class ActionControlConfiguration : ConfigurableProperty<ActionTriggerCollection, ActionControlSettings>
    {
        /// <summary>
        /// Actions an entry can attach, looked up by document node id in the AttachAction case.
        /// </summary>
        private readonly ExternalActionCollection externalActions;

        /// <summary>
        /// Private, so Create is the only way to build an instance.
        /// </summary>
        private ActionControlConfiguration(ActionTriggerCollection actionTriggers, ExternalActionCollection externalActions) : base(actionTriggers)
        {
            this.externalActions = externalActions;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ActionControlConfiguration"/> class.
        /// </summary>
        public static ActionControlConfiguration Create(ActionTriggerCollection actionTriggers, ExternalActionCollection externalActions)
        {
            return new ActionControlConfiguration(actionTriggers, externalActions);
        }

        ///<inheritdoc />
        public override PropertyInvariantName InvariantName => PropertyInvariantName.ActionControl;

        ///<inheritdoc />
        public override ActionControlSettings Get(ActionTriggerCollection modelSnapshot)
        {
            var instances = GetInstances(modelSnapshot);
            var settings = new ActionControlSettings(null, instances);
            return settings;
        }

        private static ActionControlInstanceSettings[] GetInstances(ActionTriggerCollection actionTriggers)
        {
            return actionTriggers
                .Select(trigger =>
                {
                    var triggerType = trigger.AccessPoint.Display;
                    // The node id as text is the key SetInstances uses to find this trigger again,
                    // so both sides must format it the same way.
                    var mergeKey = trigger.DocumentNodeId.ToString();
                    var targetName = trigger.DisplayName;
                    var icon = trigger.IconName;
                    // Operation and action id are left unset, so a read snapshot carries no
                    // pending operation.
                    return new ActionControlInstanceSettings(triggerType, mergeKey, targetName, icon: icon);
                })
                .ToArray();
        }

        ///<inheritdoc />
        public override Trigger GetOnChangeTrigger()
        {
            // Fires when triggers are added or removed, when any target's display changes, or when
            // a trigger's target or access point is replaced.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Node, ActionTriggerCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(Node, typeof(ActionTriggerTarget), ActionTriggerTarget.PropertyNames.Display),
                Trigger.CreateSubTreeTrigger(Node, typeof(ActionTrigger), ActionTrigger.PropertyNames.Target, ActionTrigger.PropertyNames.AccessPoint)
                );
        }

        ///<inheritdoc />
        public override IEnumerable<string> GetSearchStrings(ActionTriggerCollection modelSnapshot)
        {
            // Texts the panel can match against a search, independent of which triggers exist.
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
            yield return Resources.VisualizationPropertiesPanel_ActionControl_Header;
            yield return Resources.ActionTriggerAccessPointDisplay_FloatingButton;
            yield return Resources.ActionTriggerAccessPointDisplay_ContextMenuItem;
            yield return Resources.ActionTriggerAccessPointDisplay_TitleBarButton;
            yield return Resources.VisualizationPropertiesPanel_ActionControl_Type;
        }

        public override (ActionControlSettings, bool) Set(ActionControlSettings settings)
        {
            // The trigger is added before SetInstances indexes the collection, so it is in the
            // index but changes only if some entry carries its key.
            if (settings.Operation == ActionControlOperation.AddTrigger)
            {
                var trigger = new ActionTrigger(
                    new ActionTriggerAccessPoint(
                        ActionTriggerAccessPointDisplay.FloatingButton)
                );
                Node.Add(trigger);
            }

            SetInstances(settings);
            // Returns the incoming settings as given, paired with false.
            return (settings, false);
        }

        private void SetInstances(ActionControlSettings settings)
        {
            //Index current triggers by node id
            var actionTriggers = Node.ToDictionary(input => input.DocumentNodeId.ToString(), input => input);

            //Update triggers
            var updatedTriggers = settings.Instances.Where(instance => actionTriggers.ContainsKey(instance.MergeKey));
            // Entries whose merge key matches no current trigger are skipped without error.
            foreach (var instance in updatedTriggers)
            {
                var actionTrigger = actionTriggers[instance.MergeKey];
                // The access point is replaced only when the display type differs, so an unchanged
                // entry causes no property change.
                if (instance.TriggerType != actionTrigger.AccessPoint.Display)
                {
                    actionTrigger.AccessPoint = new ActionTriggerAccessPoint(instance.TriggerType);
                }

                // A null operation matches no case, leaving only the display-type update above.
                switch (instance.Operation)
                {
                    case ActionControlInstanceOperation.DetachAction:
                        {
                            actionTrigger.Target = null;
                            break;
                        }

                    case ActionControlInstanceOperation.DeleteTrigger:
                        {
                            Node.Remove(actionTrigger);
                            break;
                        }

                    case ActionControlInstanceOperation.AttachAction:
                        {
                            // When no external action matches ActionId, the trigger keeps its
                            // current target.
                            var action = externalActions.FirstOrDefault(externalAction => externalAction.DocumentNodeId.Equals(instance.ActionId));
                            if (action == null)
                                break;

                            actionTrigger.Target = new ExternalActionTriggerTarget(action);
                            break;
                        }

                    case ActionControlInstanceOperation.MoveUp:
                        {
                            Node.MoveForwards(actionTrigger);
                            break;
                        }

                    case ActionControlInstanceOperation.MoveDown:
                        {
                            Node.MoveBackwards(actionTrigger);
                            break;
                        }
                }

            }
        }
    }
}

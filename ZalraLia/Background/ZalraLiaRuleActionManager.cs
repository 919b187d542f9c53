/*
 * Bridges the video management system's rule engine to intrusion panel commands by advertising ten
 * actions and carrying out whichever one a rule fires. GetActionDefinitions publishes each action
 * with a Guid from Identifiers and the one item kind it may target: panel, partition, zone or
 * output. When a rule runs, ExecuteAction matches that Guid, reloads every selected item's
 * configuration under the same kind, and sends the matching Control command through the background
 * plugin held by the definition object. The action ids and item kinds in the two methods must stay
 * in step, or a rule would target items the executor looks up under another kind.
 */
using System;
using VideoOS.Platform;
using VideoOS.Platform.RuleAction;
using VideoOS.Platform.Data;
using System.Collections.ObjectModel;
using TORDABEX.Core;
using System.Globalization;
using System.Threading;
using ZalraLia.Background;
using TORDABEX.Ralnotix.Common.Commands;
using TORDABEX.Ralnotix.Common.Definitions;
using ZalraLia.Properties;

namespace ZalraLia.Background
{
    /// <summary>
    /// Rule action handler registered by the plugin definition; it holds no state except the
    /// definition, so calls for different rules share only that reference.
    /// </summary>
    internal class ZalraLiaRuleActionManager : ActionManager
    {
        /// <summary>
        /// Gives access to the running background plugin, which owns the panel connection that
        /// EnviarComandoPanel writes to.
        /// </summary>
        private readonly ZalraLiaDefinition _definition;
        /// <summary>
        /// The definition is taken as given and stored without checks, so ExecuteAction depends on
        /// its ZalraLiaBackgroundPlugin being set by the time a rule fires.
        /// </summary>
        public ZalraLiaRuleActionManager(ZalraLiaDefinition definition)
        {
            _definition = definition;
        }

        /// <summary>
        /// Each branch is a separate if rather than an else chain, but the action ids are distinct
        /// Guids, so at most one branch runs; an id matching none only writes the opening log line.
        /// An empty actionItems collection sends no command. Items are handled one after another in
        /// the order the rule lists them.
        /// </summary>
        public override void ExecuteAction(Guid actionId, Collection<FQID> actionItems, BaseEvent sourceEvent)
        {
            // The trailing 2 is the level argument passed to Globals.LogIt, kept the same on every
            // log call in this method.
            Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "Vamos a ejecutar una acción", 2);

            // Whole-panel arm: items are looked up as panel intrusion kind, matching the ItemKinds
            // published for this id in GetActionDefinitions.
            if (actionId == Identifiers.ArmarTodoItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    // Only the ObjectId of the FQID is used; plugin id and kind come from the
                    // definition's constants, so the lookup only finds the item if it was stored
                    // under that kind.
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es ARMAR TODO en " + item.Name, 2);
                    // The same CMD_ARMAR constant is used for partition arm below; what separates
                    // the two is the item passed, looked up under panel kind here and under
                    // partition kind there.
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ARMAR, false);
                }
            }

            // Whole-panel disarm, same lookup as the arm branch above with CMD_DESARMAR.
            if (actionId == Identifiers.DesarmarTodoItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es DESARMAR TODO en " + item.Name, 2);
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_DESARMAR, false);

                }
            }

            // Perimeter arm of a whole panel sends CMD_ARMAR_STAY, the same command as the partial
            // arm of a partition further down.
            if (actionId == Identifiers.ArmadoPerimetralItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaPanelIntrusionKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es ARMADO PERIMETRAL en " + item.Name, 2);
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ARMAR_STAY, false);

                }
            }

            
            // Partition-level arm: the lookup switches to ZalraLiaPartitionKind, so the selected
            // item must be a partition.
            if (actionId == Identifiers.ArmarParticionItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaPartitionKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es ARMAR en " + item.Name, 2);
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ARMAR, false);

                }
            }

            // Partition disarm, paired with the arm branch above through CMD_DESARMAR.
            if (actionId == Identifiers.DesarmarParticionItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaPartitionKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es DESARMAR en " + item.Name, 2);
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_DESARMAR, false);

                }
            }

            // Partial partition arm sends CMD_ARMAR_STAY on a partition item.
            if (actionId == Identifiers.ArmarParcialmenteParticionItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaPartitionKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es ARMAR PARCIALMENTE en " + item.Name, 2);
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ARMAR_STAY, false);

                }
            }

            // Zone bypass; items are looked up as zone kind.
            if (actionId == Identifiers.AnularZonaItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaZoneKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es ANULAR en " + item.Name, 2);
                    // Bypass and restore both send CMD_ANULAR; only this final argument differs,
                    // true here and false in the restore branch.
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ANULAR, true);

                }
            }

            // Zone restore, the counterpart of bypass above.
            if (actionId == Identifiers.RestablecerZonaItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaZoneKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es RESTABLECER en " + item.Name, 2);
                    // Same command as bypass with false as the last argument, which is the only
                    // thing telling the plugin to restore rather than bypass.
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ANULAR, false);

                }
            }

            // Output activation; items are looked up as output kind.
            if (actionId == Identifiers.ActivarSalidaItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaOutputKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es ACTIVAR en " + item.Name, 2);
                    // Activate and deactivate share CMD_ACTIVAR; the final argument is true here
                    // and false in the deactivate branch.
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ACTIVAR, true);

                }
            }

            // Output deactivation, counterpart of the branch above.
            if (actionId == Identifiers.DesactivarSalidaItemId)
            {
                foreach (FQID actionItem in actionItems)
                {
                    Item item = Configuration.Instance.GetItemConfiguration(ZalraLiaDefinition.ZalraLiaPluginId, ZalraLiaDefinition.ZalraLiaOutputKind, actionItem.ObjectId);
                    Globals.LogIt(false, " > ZalraLiaBackgroundPluginActionManager", "    La Acción es DESACTIVAR en " + item.Name,2);
                    _definition.ZalraLiaBackgroundPlugin.EnviarComandoPanel(item, Control.CMD_ACTIVAR, false);

                }
            }
        }

        /// <summary>
        /// Builds the action list shown to rule authors; the strings resource class reads the
        /// thread's UI culture, so the culture is chosen first and every name, selection text and
        /// description below is resolved in that language.
        /// </summary>
        public override Collection<ActionDefinition> GetActionDefinitions()
        {

            // Starts from the thread's current UI culture, so with no usable setting the texts
            // come out in whatever culture the host already set.
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentUICulture;
            string newCulture;
            // A stored BackgroundLanguage value overrides the default. If the setting is missing
            // or empty the existing culture is kept; a name CultureInfo does not recognise makes
            // the constructor throw.
            if (ZalraLiaDefinition.TryReadSetting("BackgroundLanguage", out newCulture))
            {
                if (!string.IsNullOrEmpty(newCulture))
                {
                    cultureInfo = new CultureInfo(newCulture);
                }
            }

            // The culture is assigned to the thread itself and not restored afterwards, so later
            // resource lookups on this thread also use it.
            Thread.CurrentThread.CurrentUICulture = cultureInfo;


            // Ten definitions, one per branch in ExecuteAction: three take a panel, three a
            // partition, two a zone and two an output. Each ActionElement limits the rule editor
            // to one item kind.
            return new Collection<ActionDefinition>
                {

                    new ActionDefinition
                    {
                        // This Id must equal the Guid tested in ExecuteAction and its ItemKinds
                        // must match the kind used there in GetItemConfiguration; the same pairing
                        // holds for every entry below.
                        Id = Identifiers.ArmarTodoItemId,
                        Name = strings.ACT_ARM_ALL_NAME, 
                        SelectionText = strings.ACT_ARM_ALL_SELECTION_TEXT,
                        DescriptionText = strings.ACT_ARM_ALL_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_PANEL_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaPanelIntrusionKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.DesarmarTodoItemId,
                        Name = strings.ACT_DISARM_ALL_NAME, 
                        SelectionText = strings.ACT_DISARM_ALL_SELECTION_TEXT,
                        DescriptionText = strings.ACT_DISARM_ALL_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_PANEL_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaPanelIntrusionKind}
                        }
                    },
                                        new ActionDefinition
                    {
                        Id = Identifiers.ArmadoPerimetralItemId,
                        Name = strings.ACT_PARTIAL_ARM_ALL_NAME, 
                        SelectionText = strings.ACT_PARTIAL_ARM_ALL_SELECTION_TEXT,
                        DescriptionText = strings.ACT_PARTIAL_ARM_ALL_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_PANEL_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaPanelIntrusionKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.ArmarParticionItemId,
                        Name = strings.ACT_ARM_NAME,
                        SelectionText = strings.ACT_ARM_SELECTION_TEXT,
                        DescriptionText = strings.ACT_ARM_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_PARTITION_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaPartitionKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.DesarmarParticionItemId,
                        Name = strings.ACT_DISARM_NAME,
                        SelectionText = strings.ACT_DISARM_SELECTION_TEXT,
                        DescriptionText = strings.ACT_DISARM_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_PARTITION_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaPartitionKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.ArmarParcialmenteParticionItemId,
                        Name =strings.ACT_PARTIAL_ARM_NAME,
                        SelectionText = strings.ACT_PARTIAL_ARM_SELECTION_TEXT,
                        DescriptionText = strings.ACT_PARTIAL_ARM_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_PARTITION_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaPartitionKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.AnularZonaItemId,
                        Name = strings.ACT_BYPASS_NAME,
                        SelectionText = strings.ACT_BYPASS_SELECTION_TEXT,
                        DescriptionText = strings.ACT_BYPASS_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_ZONE_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaZoneKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.RestablecerZonaItemId,
                        Name = strings.ACT_UNBYPASS_NAME, 
                        SelectionText = strings.ACT_UNBYPASS_SELECTION_TEXT,
                        DescriptionText = strings.ACT_UNBYPASS_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_ZONE_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaZoneKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.ActivarSalidaItemId,
                        Name = strings.ACT_ACTIVATE_NAME,
                        SelectionText = strings.ACT_ACTIVATE_SELECTION_TEXT,
                        DescriptionText = strings.ACT_ACTIVATE_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_OUTPUT_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaOutputKind}
                        }
                    },
                    new ActionDefinition
                    {
                        Id = Identifiers.DesactivarSalidaItemId,
                        Name = strings.ACT_DEACTIVATE_NAME,
                        SelectionText = strings.ACT_DEACTIVATE_SELECTION_TEXT,
                        DescriptionText = strings.ACT_DEACTIVATE_DESCRIPTION_TEXT,
                        ActionItemKind = new ActionElement
                        {
                            DefaultText = strings.ACT_OUTPUT_DEFAULT_TEXT,
                            ItemKinds = new Collection<Guid>{ ZalraLiaDefinition.ZalraLiaOutputKind}
                        }
                    },
               };
        }
    }
}

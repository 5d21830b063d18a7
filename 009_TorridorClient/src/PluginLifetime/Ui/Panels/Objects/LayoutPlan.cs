using System.Collections.Generic;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Ui.Controls;
using Torridor.BaseModel.Widgets;
using Torridor.Ui.Controls;
using Torridor.Ui.ObjectViews;
using Torridor.Ui;
using static Torridor.BaseModel.BaseModelCommands;

namespace Torridor.Client.PluginLifetime.Ui.Panels.Objects;

/// <summary>
///     A layout plan: the blocks it places and the block being dragged.
/// </summary>
internal readonly record struct LayoutPlan(List<LayoutBlock> Blocks, LayoutBlock Dragged);

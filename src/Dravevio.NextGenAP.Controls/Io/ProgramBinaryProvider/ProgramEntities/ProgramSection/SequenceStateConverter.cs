/*
 * Converts between the containers of a program binary's program section and the state diagrams of
 * the editor, in both directions. SequenceStateConverter rebuilds one state per call, in two
 * passes: it first makes the blocks from palette templates, then adds their links as connections
 * or diagram outputs. It keeps state across calls so that state transitions find their targets.
 * ProgramSectionBuilder goes the other way: it flattens the base program and each sequence state
 * into block containers and fills one shared constant section and one shared parameter section,
 * which the containers refer to by list index. In both directions, a link with no output name and
 * target state 0 stands for a block-to-block connection.
 */
namespace Dravevio.NextGenAP.Controls.Io.ProgramBinaryProvider.ProgramEntities.ProgramSection
{
    #region

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;

    using Dravevio.NextGenAP.Controls.Abstract;
    using Dravevio.NextGenAP.Controls.BlockElements;
    using Dravevio.NextGenAP.Controls.Hosts;
    using Dravevio.NextGenAP.Controls.IOElements;
    using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.BooleanIoElements;
    using Dravevio.NextGenAP.Controls.IOElements.BlockIoElements.DoubleIoElements;
    using Dravevio.NextGenAP.Controls.IOElements.DiagramOutputs.BooleanDiagramOutputs;
    using Dravevio.NextGenAP.Controls.SequenceElements;
    using Dravevio.NextGenAP.Core.Converters;

    #endregion

    /// <summary>
    ///     Builds a state with its diagram from a container, with the palette templates and the sections in the mapper's
    ///     properties ("Blocks", "Inputs", "Outputs", "States", "Constants", "Parameters"). A container without a name is the base state.
    ///     One instance converts the states of one program: state transition outputs find their target once it is converted.
    /// </summary>
    public class SequenceStateConverter : IMapperConverter<SequenceStateContainer, SequenceStateElement>
    {
        /// <summary>
        /// Named states converted so far by this instance; transition targets are looked up here.
        /// The base state is never added, so no transition resolves to it.
        /// </summary>
        private readonly List<SequenceStateElement> states = new List<SequenceStateElement>();

        /// <summary>
        /// Transition outputs whose target state index has not yet matched a converted state, each
        /// with that index. An entry leaves once it is resolved; one whose target never arrives
        /// keeps a null TargetState.
        /// </summary>
        private readonly Dictionary<StateTransitionDiagramOutput, ushort> pendingTransitions = new Dictionary<StateTransitionDiagramOutput, ushort>();

        /// <inheritdoc />
        public SequenceStateElement Convert(SequenceStateContainer container, IDictionary<string, object> properties)
        {
            // The sections are read by position: an input's Constant and a link's or input's
            // Parameter are list indices, with -1 meaning none.
            var constants = (ConstantSection)properties["Constants"];
            var parameters = (ParameterSection)properties["Parameters"];
            // A named state starts as a clone of the "States" palette entry with the same display
            // name, or as a new state with that name when there is no such entry.
            var state = container.Name == null
                ? new SequenceStateElement("BaseState")
                : (SequenceStateElement)((IEnumerable<BaseElement>)properties["States"])
                      .FirstOrDefault(s => s.DisplayName == container.Name)?.Clone() ?? new SequenceStateElement(container.Name);
            state.SequenceStateIndex = container.SequenceStateIndex;
            var host = state.DiagramHost;
            var blocks = new Dictionary<uint, BlockElement>();

            // Blocks are made in a first pass so that the link pass below can find target blocks
            // listed later. A later block with a duplicate id replaces the earlier one in the
            // lookup, but both stay in the diagram.
            foreach (var blockContainer in container.BlockContainers)
            {
                var block = (BlockElement)CloneTemplate(properties, "Blocks", blockContainer.Template, null);
                block.BlockId = blockContainer.BlockId;
                block.Position = new Point(blockContainer.X, blockContainer.Y);
                foreach (var input in blockContainer.Inputs)
                {
                    // The input template must match both the name and the data type of the pin it
                    // plugs into, so templates that share a name are told apart by type.
                    var element = CloneTemplate(properties, "Inputs", input.Name, block.InputPins[input.Pin].DataType);
                    if (element is ConstantBooleanIoElement booleanConstant)
                    {
                        // Constants are stored as numbers; a boolean constant is true for any
                        // nonzero value, e.g. 0 gives false and 1 gives true.
                        booleanConstant.ConstantValue = constants.Constants[input.Constant] != 0;
                    }
                    else if (element is ConstantNumericIoElement numericConstant)
                    {
                        numericConstant.ConstantValue = constants.Constants[input.Constant];
                    }

                    SetParameter(element, parameters, input.Parameter);
                    block.SetInput(input.Pin, (BaseBlockIoElement)element);
                }

                host.Elements.Add(block);
                blocks[block.BlockId] = block;
            }

            var outputs = new Dictionary<string, BaseDiagramOutputElement>();
            foreach (var blockContainer in container.BlockContainers)
            {
                var source = blocks[blockContainer.BlockId];
                foreach (var link in blockContainer.Links)
                {
                    // An empty output name with target state 0 marks a plain block-to-block link,
                    // as ToLink writes it; every other link ends in a diagram output or a
                    // transition.
                    if (link.Output == null && link.TargetState == 0)
                    {
                        host.Connections.Add(new Connection(source, blocks[link.TargetBlockId], link.TargetPin));
                        continue;
                    }

                    // Links to one output element share its name (or target state) and position.
                    var key = $"{link.Output}|{link.TargetState}|{link.X}|{link.Y}";
                    // Example: two links keyed "Motor|0|10|20" produce one output element with two
                    // connections into it.
                    if (!outputs.TryGetValue(key, out var output))
                    {
                        // A link without an output name is a state transition whose target is
                        // resolved later by index. Other outputs clone an "Outputs" template that
                        // matches the source block's output data type.
                        output = link.Output == null
                            ? this.CreateTransition(link.TargetState)
                            : (BaseDiagramOutputElement)CloneTemplate(properties, "Outputs", link.Output, source.OutputPlaceholder.DataType);
                        SetParameter(output, parameters, link.Parameter);
                        output.Position = new Point(link.X, link.Y);
                        host.Elements.Add(output);
                        outputs[key] = output;
                    }

                    host.Connections.Add(new Connection(source, output));
                }
            }

            if (container.Name != null)
            {
                this.states.Add(state);
            }

            // Resolution runs after every conversion, including the state just added. A transition
            // to the same state or an earlier one resolves now; one to a later state waits for
            // that state's Convert call. ToList copies the entries, so removing them inside the
            // loop is allowed.
            foreach (var pending in this.pendingTransitions.ToList())
            {
                pending.Key.TargetState = this.states.FirstOrDefault(s => s.SequenceStateIndex == pending.Value);
                if (pending.Key.TargetState != null)
                {
                    this.pendingTransitions.Remove(pending.Key);
                }
            }

            return state;
        }

        private StateTransitionDiagramOutput CreateTransition(ushort targetState)
        {
            var transition = new StateTransitionDiagramOutput();
            this.pendingTransitions.Add(transition, targetState);
            return transition;
        }

        /// <summary>
        /// Takes the first template under the key whose display name matches and, when dataType is
        /// given, whose data type matches too. It returns a clone, so the palette entry itself is
        /// never placed in a diagram, and throws InvalidDataException when nothing matches.
        /// </summary>
        private static BaseElement CloneTemplate(IDictionary<string, object> properties, string key, string name, Type dataType)
        {
            var template = ((IEnumerable<BaseElement>)properties[key]).FirstOrDefault(
                t => t.DisplayName == name && (dataType == null || ((BaseIoElement)t).DataType == dataType));
            return template?.Clone() ?? throw new InvalidDataException($"The block library has no element '{name}' in {key}.");
        }

        /// <summary>
        /// A negative index means no parameter; elements that take no parameter ignore the index.
        /// </summary>
        private static void SetParameter(BaseElement element, ParameterSection parameters, int index)
        {
            if (index >= 0 && element is IParameterElement parameterElement)
            {
                parameterElement.ParameterName = parameters.Parameters[index];
            }
        }
    }

    /// <summary>
    ///     Turns the states of a sequence host into the sections of a program binary.
    /// </summary>
    internal static class ProgramSectionBuilder
    {
        /// <summary>
        ///     Builds the program section of the host, with its constant and parameter sections.
        /// </summary>
        internal static ProgramSection Build(SequenceHost host, out ConstantSection constants, out ParameterSection parameters)
        {
            var constantSection = new ConstantSection();
            var parameterSection = new ParameterSection();
            // The base program's containers are built before the states, and all of them share one
            // constant section and one parameter section, so indices keep counting across states.
            // E.g. a base diagram with two constants makes the first state's first constant index
            // 2.
            var program = new ProgramSection
            {
                BlockContainers = ToContainers(host.BaseProgramSequenceState, constantSection, parameterSection),
                SequenceStateContainers = host.GetSequenceStates().Select(state => new SequenceStateContainer
                {
                    Name = state.DisplayName,
                    SequenceStateIndex = state.SequenceStateIndex,
                    BlockContainers = ToContainers(state, constantSection, parameterSection)
                }).ToList()
            };
            constants = constantSection;
            parameters = parameterSection;
            return program;
        }

        private static List<BlockContainer> ToContainers(SequenceStateElement state, ConstantSection constants, ParameterSection parameters)
        {
            var host = state.DiagramHost;
            // Pin is the placeholder's position, taken before empty placeholders are dropped. So
            // placeholders [A, empty, B] give pins 0 and 2, which the reader uses with
            // block.InputPins. Links are this block's outgoing connections, minus transitions to
            // deleted states.
            return host.GetBlockElements().Select(block => new BlockContainer
            {
                BlockId = block.BlockId,
                Template = block.DisplayName,
                X = block.Position.X,
                Y = block.Position.Y,
                Inputs = block.InputPlaceholders.Select((placeholder, pin) => new { Element = placeholder.IoElement, Pin = pin })
                    .Where(input => input.Element != null)
                    .Select(input => new InputContainer
                    {
                        Pin = input.Pin,
                        Name = input.Element.DisplayName,
                        Constant = AddConstant(input.Element, constants),
                        Parameter = AddParameter(input.Element, parameters)
                    }).ToList(),
                Links = host.Connections.Where(c => c.Source == block && !IsTransitionToRemovedState(c, state)).Select(c => ToLink(c, parameters)).ToList()
            }).ToList();
        }

        /// <summary>A transition whose target state was deleted from the sequence is not written.</summary>
        private static bool IsTransitionToRemovedState(Connection connection, SequenceStateElement state)
        {
            // The check applies only when the state belongs to a sequence host; otherwise every
            // transition is written.
            return connection.Target is StateTransitionDiagramOutput transition && state.SequenceHost != null
                && !state.SequenceHost.GetSequenceStates().Contains(transition.TargetState);
        }

        private static LinkContainer ToLink(Connection connection, ParameterSection parameters)
        {
            if (connection.Target is BlockElement target)
            {
                return new LinkContainer { TargetBlockId = target.BlockId, TargetPin = connection.TargetPin };
            }

            // A transition is written with no output name and its target's index, or 0 when it has
            // no target. Other outputs are written by display name with TargetState 0.
            var transition = connection.Target as StateTransitionDiagramOutput;
            return new LinkContainer
            {
                Output = transition == null ? connection.Target.DisplayName : null,
                TargetState = transition?.TargetState?.SequenceStateIndex ?? 0,
                Parameter = AddParameter(connection.Target, parameters),
                X = connection.Target.Position.X,
                Y = connection.Target.Position.Y
            };
        }

        /// <summary>
        /// Boolean constants become 1 or 0 and numeric ones their UserValue; other elements return
        /// -1. Every constant gets a new entry even when the value repeats, e.g. two inputs set to
        /// 5 get indices 0 and 1.
        /// </summary>
        private static int AddConstant(BaseIoElement element, ConstantSection constants)
        {
            var value = element is ConstantBooleanIoElement booleanConstant
                ? (booleanConstant.UserValue ? 1 : 0)
                : (element as ConstantNumericIoElement)?.UserValue;
            if (value == null)
            {
                return -1;
            }

            constants.Constants.Add(value.Value);
            return constants.Constants.Count - 1;
        }

        /// <summary>
        /// Parameters are deduplicated by name, so elements sharing a name share an index; e.g.
        /// "Speed", "Ramp", "Speed" give 0, 1, 0. Elements without a parameter name return -1.
        /// </summary>
        private static int AddParameter(BaseElement element, ParameterSection parameters)
        {
            var name = (element as IParameterElement)?.ParameterName;
            if (name == null)
            {
                return -1;
            }

            if (!parameters.Parameters.Contains(name))
            {
                parameters.Parameters.Add(name);
            }

            return parameters.Parameters.IndexOf(name);
        }
    }
}

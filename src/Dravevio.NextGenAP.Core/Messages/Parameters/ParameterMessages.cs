using System;

namespace Dravevio.NextGenAP.Core.Messages.Parameters
{
    /// <summary>
    /// Kind of a selected drive parameter.
    /// </summary>
    public enum DriveParameterType
    {
        ConstantBit,
        Constant
    }

    /// <summary>
    /// A drive parameter: its name, data type and the name a block binds to.
    /// </summary>
    public class DriveParameter
    {
        public string Name { get; set; }

        public Type ParameterType { get; set; }

        public string BindingName { get; set; }
    }

    /// <summary>
    /// An IO element (Sender) asks to select a parameter; Value is its current binding text.
    /// </summary>
    public class ParameterSelectionRequestMessage
    {
        public ParameterSelectionRequestMessage(object sender, object value)
        {
            Sender = sender;
            Value = value;
        }

        public object Sender { get; }

        public object Value { get; }
    }

    /// <summary>
    /// Asks the host to open its parameter selection window.
    /// </summary>
    public class ParameterSelectionWindowRequestMessage : BaseDriveConnectionMessage
    {
        public ParameterSelectionWindowRequestMessage(int channel, int driveNode, bool isDiagramOutput, bool isBooleanInput, Type dataType, string parameterName)
            : base(channel, driveNode)
        {
            IsDiagramOutput = isDiagramOutput;
            IsBooleanInput = isBooleanInput;
            DataType = dataType;
            ParameterName = parameterName;
        }

        public bool IsDiagramOutput { get; }

        public bool IsBooleanInput { get; }

        public Type DataType { get; }

        public string ParameterName { get; }
    }

    /// <summary>
    /// The host's parameter selection window answers with the selected parameter.
    /// </summary>
    public class DriveParameterSelectedMessage : BaseDriveConnectionMessage
    {
        public DriveParameterSelectedMessage(int channel, int driveNode, DriveParameter parameter, DriveParameterType parameterType, int bit)
            : base(channel, driveNode)
        {
            Parameter = parameter;
            ParameterType = parameterType;
            Bit = bit;
        }

        public DriveParameter Parameter { get; }

        public DriveParameterType ParameterType { get; }

        public int Bit { get; }
    }

    /// <summary>
    /// Tells the IO element (Element) which parameter was selected for it; Kind is the view model's parameter type.
    /// </summary>
    public class ParameterSelectedMessage
    {
        public ParameterSelectedMessage(object element, string parameterName, Type parameterType, string bindingName, int bit, int kind)
        {
            Element = element;
            ParameterName = parameterName;
            ParameterType = parameterType;
            BindingName = bindingName;
            Bit = bit;
            Kind = kind;
        }

        public object Element { get; }

        public string ParameterName { get; }

        public Type ParameterType { get; }

        public string BindingName { get; }

        public int Bit { get; }

        public int Kind { get; }
    }
}

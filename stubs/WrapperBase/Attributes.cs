// Small working replacement for the wrapper base library (torneTec.CmnEcuConfigBaseServices): the
// attributes and enums a generated wrapper module is described with; not the library's own code.
namespace torneTec.CmnEcuConfigBaseServices
{
    using System;

    /// <summary>
    /// The definition path of a wrapper class or property. A property may carry several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true)]
    public class DefinitionRefAttribute : Attribute
    {
        public DefinitionRefAttribute(string text)
        {
            this.Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// One id per instance, so that TypeDescriptor keeps every one of a property's references.
        /// </summary>
        public override object TypeId
        {
            get { return this; }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ParameterTypeAttribute : Attribute
    {
        public ParameterTypeAttribute(EnumParameterType parameterType)
        {
            this.ParameterType = parameterType;
        }

        public EnumParameterType ParameterType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyTypeAttribute : Attribute
    {
        public PropertyTypeAttribute(EnumPropertyType propertyType)
        {
            this.PropertyType = propertyType;
        }

        public EnumPropertyType PropertyType { get; }
    }

    /// <summary>
    /// On a module's implemented interface: names a further property that a plain import takes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = true)]
    public class DoImportAttribute : Attribute
    {
        public DoImportAttribute(string text)
        {
            this.Text = text;
        }

        public string Text { get; }
    }

    public enum EnumContainerType
    {
        SingleValue,
        MultiValue,
        ChoiceContainer
    }

    public enum EnumPropertyType
    {
        Container,
        ChoiceContainer
    }

    public enum EnumParameterType
    {
        UBYTE,
        VUBYTE,
        VAR_VUBYTE,
        VAR_BOOL,
        VAR_F32,
        VAR_UWORD,
        ULONG,
        STRING,
        SW_INSTANCE,
        NUMBER,
        DERIVATIVED,
        VUQWORD,
        isIgnoredType,
        DefinitionRef,
        InstanceRef,
        SymbolicNameRef,
        ChoiceReferenceRef,
        ParameterRef
    }

    public enum EnumImportExportResult
    {
        Success,
        Warning,
        Cancel,
        Aborted
    }
}

namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.Messages
{
    using torneTec.SystemDesk.Core;

    /// <summary>
    /// IEntityImportMessages info message is thrown when message start import entities
    /// </summary>
    public class StartImportInfoMessage : RawMessage
    {
        /// <summary>
        /// All messages in this file share module name, main module number 100 and submodule number
        /// 1440, and are told apart only by MessageCode. Codes run without gaps from 1000 to 1016
        /// here and go on to 1019 in Messages.cs, so a new message must not reuse an existing code.
        /// </summary>
        public StartImportInfoMessage()
            : base(Severity.INFO)
        {
            // The module name and numbers must stay the same across these classes, since a message
            // is identified by their combination with the code.
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1000;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages info message is thrown when message end import entities
    /// </summary>
    public class EndImportInfoMessage : RawMessage
    {
        public EndImportInfoMessage()
            : base(Severity.INFO)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1001;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages warning message is thrown when message file not exists
    /// </summary>
    public class MsgFileNotExistWarningMessage : RawMessage
    {
        /// <summary>
        /// The file name is the single parameter; its position in the parameter list is what the
        /// message text refers to.
        /// </summary>
        public MsgFileNotExistWarningMessage(string fileName)
            : base(Severity.WARNING)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1002;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            this.AddParameter(fileName);
        }
    }

    /// <summary>
    /// IEntityImportMessages warning message is thrown when the definition reference is not found
    /// </summary>
    public class DefinitionRefNotFoundWarningMessage : RawMessage
    {
        public DefinitionRefNotFoundWarningMessage(string definitionReference)
            : base(Severity.WARNING)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1003;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            this.AddParameter(definitionReference);
        }
    }

    /// <summary>
    /// IEntityImportMessages warning message is thrown when the ParameterValue value is not filled
    /// </summary>
    public class NullEmptyParameterValueWarningMessage : RawMessage
    {
        /// <summary>
        /// Same code pattern as 1003 but a distinct code, so the two warnings stay distinguishable
        /// even with the same parameter.
        /// </summary>
        public NullEmptyParameterValueWarningMessage(string definitionReference)
            : base(Severity.WARNING)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1004;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            this.AddParameter(definitionReference);
        }
    }

    /// <summary>
    /// IEntityImportMessages warning message is thrown when the ReferenceValue is not filled
    /// </summary>
    public class NullEmptyReferenceValueWarningMessage : RawMessage
    {
        /// <summary>
        /// Carries no parameter, so the report does not name the affected reference.
        /// </summary>
        public NullEmptyReferenceValueWarningMessage()
            : base(Severity.WARNING)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1005;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when the assigned EcucParameterValue is not of the possible type (SetParameterValueException)
    /// </summary>
    public class SetParameterValueErrorMessage : RawMessage
    {
        /// <summary>
        /// Parameter order is fixed: definition reference first, then the exception text.
        /// </summary>
        public SetParameterValueErrorMessage(string DefinitionReference, string InternalException)
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1006;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            this.AddParameter(DefinitionReference);
            this.AddParameter(InternalException);
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when the assigned path is not of the possible type (SetReferenceValueException)
    /// </summary>
    public class SetReferenceValueErrorMessage : RawMessage
    {
        /// <summary>
        /// Carries the container as the only parameter.
        /// </summary>
        public SetReferenceValueErrorMessage(string container)
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1007;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
            this.AddParameter(container);
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when a reference value in choice container could not set
    /// </summary>
    public class SetReferenceValueInChoiceContainerErrorMessage : RawMessage
    {
        /// <summary>
        /// The remaining messages carry no parameters and differ only in severity and code.
        /// </summary>
        public SetReferenceValueInChoiceContainerErrorMessage()
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1008;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when a choice container could not imported
    /// </summary>
    public class ImportChoiceContainerErrorMessage : RawMessage
    {
        public ImportChoiceContainerErrorMessage()
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1009;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when a container could not imported
    /// </summary>
    public class ImportContainerErrorMessage : RawMessage
    {
        public ImportContainerErrorMessage()
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1010;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when a choice container could not exported
    /// </summary>
    public class ExportChoiceContainerErrorMessage : RawMessage
    {
        public ExportChoiceContainerErrorMessage()
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1011;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when a module container could not exported
    /// </summary>
    public class ExportModuleContainerErrorMessage : RawMessage
    {
        public ExportModuleContainerErrorMessage()
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1012;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when a submodule container could not exported
    /// </summary>
    public class ExportSubContainerErrorMessage : RawMessage
    {
        public ExportSubContainerErrorMessage()
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1013;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages error message is thrown when a choice multiple value container could not exported
    /// </summary>
    public class ExportChoiceMulitValueContainerErrorMessage : RawMessage
    {
        /// <summary>
        /// Highest export error code; the start and end export messages follow it at 1015 and 1016.
        /// </summary>
        public ExportChoiceMulitValueContainerErrorMessage()
            : base(Severity.ERROR)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1014;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages info message is thrown when message start export entities
    /// </summary>
    public class StartExportInfoMessage : RawMessage
    {
        /// <summary>
        /// Paired with EndExportInfoMessage, code 1016, in the same way the import start 1000 pairs
        /// with end 1001.
        /// </summary>
        public StartExportInfoMessage()
            : base(Severity.INFO)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1015;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }

    /// <summary>
    /// IEntityImportMessages info message is thrown when message end export entities
    /// </summary>
    public class EndExportInfoMessage : RawMessage
    {
        public EndExportInfoMessage()
            : base(Severity.INFO)
        {
            this.ModuleName = "WrapperEntityImportExport";
            this.MainModuleNumber = 100;
            this.SubModuleNumber = 1440;
            this.MessageCode = 1016;
            this.DialogFormat = DialogFormat.FORMAT_INTERNAL;
        }
    }
}

/*
 * Converts messages between the SystemDesk Core RawMessage model and the CmnEcuConfigBaseServices
 * IMessage model, in both directions. ToSubstituteMessage and ToRawMessage copy the module name,
 * module numbers and message code unchanged, translate severity and dialog format through the
 * switch helpers, and rebuild each parameter as a new value/link pair. Both recurse into child
 * messages, so a whole message tree is converted. SubstituteRawMessage lets ToRawMessage build a
 * concrete RawMessage with every field set in one constructor call. The enum mappings pair members
 * of the same name, and values without a case fall back to WARNING or FORMAT_INTERNAL.
 */
namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport
{
    using System.Collections.Generic;
    using torneTec.CmnEcuConfigBaseServices.Messages;

    /// <summary>
    /// A SubstituteRawMessage - class to substitute a SystemDesk message with parameters and module number
    /// </summary>
    public class SubstituteRawMessage : torneTec.SystemDesk.Core.RawMessage
    {
        /// <summary>
        /// The base constructor takes only the severity, so the other fields are assigned
        /// afterwards. Parameters are appended through AddParameters in the order the collection
        /// yields them.
        /// </summary>
        public SubstituteRawMessage(torneTec.SystemDesk.Core.Severity severity, string moduleName, int mainModuleNumber, int SubModuleNumber, int messageCode, torneTec.SystemDesk.Core.DialogFormat dialogFormat, ICollection<torneTec.SystemDesk.Core.IParameterListItem> parameters)
            : base(severity)
        {
            this.ModuleName = moduleName;
            this.MainModuleNumber = mainModuleNumber;
            this.SubModuleNumber = SubModuleNumber;
            this.MessageCode = messageCode;
            this.DialogFormat = dialogFormat;
            this.AddParameters(parameters);
        }
    }

    /// <summary>
    /// A IMessageExtension - class to substitute a torneTec.CmnEcuConfigBaseServices.Messages.IMessage message to a RawMessage message and reverse
    /// </summary>
    public static class IMessageExtension
    {
        /// <summary>
        /// Builds a BaseMessage from the raw message and returns it as IMessage. Child messages are
        /// converted by calling this method recursively, so a raw tree of any depth becomes a
        /// BaseMessage tree with the same shape and child order.
        /// </summary>
        public static IMessage ToSubstituteMessage(this torneTec.SystemDesk.Core.RawMessage rawMessage)
        {
            var subParameters = ToSubstituteParamters(rawMessage.Parameters);

            BaseMessage baseMessage = new BaseMessage();
            baseMessage.Severity = ToSubstituteSeverity(rawMessage.Severity);
            baseMessage.DialogFormat = ToSubstituteDialogFormat(rawMessage.DialogFormat);
            baseMessage.MainModuleNumber = rawMessage.MainModuleNumber;
            baseMessage.SubModuleNumber = rawMessage.SubModuleNumber;
            baseMessage.MessageCode = rawMessage.MessageCode;
            baseMessage.ModuleName = rawMessage.ModuleName;
            baseMessage.AddParameters(subParameters);

            // Each converted child is attached to the new parent in the raw message's child order.
            // A child's own children are handled inside the recursive call.
            foreach (var childMessage in rawMessage.ChildMessages)
            {
                baseMessage.AddChildMessage(ToSubstituteMessage(childMessage));
            }

            return baseMessage;
        }

        /// <summary>
        /// Creates a new list with one MessageParameter per raw item, keeping Value, LinkInfo and
        /// the original order. An empty input gives an empty list.
        /// </summary>
        public static IList<IParameterListItem> ToSubstituteParamters(IList<torneTec.SystemDesk.Core.IParameterListItem> rawParameters)
        {
            List<IParameterListItem> subParameters = new List<IParameterListItem>();
            foreach (torneTec.SystemDesk.Core.IParameterListItem item in rawParameters)
            {
                subParameters.Add(new MessageParameter(item.Value, item.LinkInfo));
            }

            return subParameters;
        }

        /// <summary>
        /// Maps a Core severity to the CmnEcuConfigBaseServices severity of the same name.
        /// </summary>
        public static Severity ToSubstituteSeverity(torneTec.SystemDesk.Core.Severity severity)
        {
            switch (severity)
            {
                case torneTec.SystemDesk.Core.Severity.NONE:
                    return Severity.NONE;
                case torneTec.SystemDesk.Core.Severity.INFO:
                    return Severity.INFO;
                case torneTec.SystemDesk.Core.Severity.ERROR:
                    return Severity.ERROR;
                case torneTec.SystemDesk.Core.Severity.FATAL:
                    return Severity.FATAL;
                case torneTec.SystemDesk.Core.Severity.INTERNAL_ERROR:
                    return Severity.INTERNAL_ERROR;
                case torneTec.SystemDesk.Core.Severity.IGNORE:
                    return Severity.IGNORE;
                // WARNING has no case of its own, so it and any value not listed above reach this
                // default and map to WARNING. A severity added to the Core enum would therefore
                // come out as WARNING unless a case is added here and in ToRawSeverity.
                default:
                    return Severity.WARNING;
            }
        }

        /// <summary>
        /// Maps a Core dialog format to the CmnEcuConfigBaseServices dialog format of the same
        /// name.
        /// </summary>
        public static DialogFormat ToSubstituteDialogFormat(torneTec.SystemDesk.Core.DialogFormat dialogFormat)
        {
            switch (dialogFormat)
            {
                case torneTec.SystemDesk.Core.DialogFormat.NONE:
                    return DialogFormat.NONE;
                case torneTec.SystemDesk.Core.DialogFormat.FORMAT_RTE_SHERR:
                    return DialogFormat.FORMAT_RTE_SHERR;
                case torneTec.SystemDesk.Core.DialogFormat.FORMAT_CCT_SHERR:
                    return DialogFormat.FORMAT_CCT_SHERR;
                case torneTec.SystemDesk.Core.DialogFormat.FORMAT_SUCCESS:
                    return DialogFormat.FORMAT_SUCCESS;
                case torneTec.SystemDesk.Core.DialogFormat.FORMAT_INFO:
                    return DialogFormat.FORMAT_INFO;
                case torneTec.SystemDesk.Core.DialogFormat.FORMAT_ERROR:
                    return DialogFormat.FORMAT_ERROR;
                case torneTec.SystemDesk.Core.DialogFormat.FORMAT_WARNING:
                    return DialogFormat.FORMAT_WARNING;
                case torneTec.SystemDesk.Core.DialogFormat.FORMAT_EXECUTION:
                    return DialogFormat.FORMAT_EXECUTION;
                // FORMAT_INTERNAL, which the message classes of this library use, has no case and
                // is produced only through this default, as is any unlisted value.
                default:
                    return DialogFormat.FORMAT_INTERNAL;
            }
        }

        /// <summary>
        /// Reverses ToSubstituteMessage. Parameters, severity and dialog format are converted first
        /// so the SubstituteRawMessage can be built in one constructor call. Children are then
        /// converted recursively and appended with AddChild.
        /// </summary>
        public static torneTec.SystemDesk.Core.RawMessage ToRawMessage(this IMessage baseMessage)
        {
            var parameters = ToRawParamters(baseMessage.Parameters);
            var severity = ToRawSeverity(baseMessage.Severity);
            var dialogFormat = ToRawDialogFormat(baseMessage.DialogFormat);

            torneTec.SystemDesk.Core.RawMessage rawMessage = new SubstituteRawMessage(severity, baseMessage.ModuleName, baseMessage.MainModuleNumber, baseMessage.SubModuleNumber, baseMessage.MessageCode, dialogFormat, parameters);

            // A null child collection is treated as having no children.
            if (baseMessage.ChildMessages != null)
            {
                foreach (IMessage childMessage in baseMessage.ChildMessages)
                {
                    rawMessage.AddChild(ToRawMessage(childMessage));
                }
            }

            return rawMessage;
        }

        /// <summary>
        /// A null parameter list yields an empty list, so the SubstituteRawMessage constructor
        /// always receives a collection.
        /// </summary>
        private static IList<torneTec.SystemDesk.Core.IParameterListItem> ToRawParamters(IList<IParameterListItem> baseParameters)
        {
            List<torneTec.SystemDesk.Core.IParameterListItem> parameters = new List<torneTec.SystemDesk.Core.IParameterListItem>();
            if (baseParameters != null)
            {
                foreach (IParameterListItem item in baseParameters)
                {
                    parameters.Add(new torneTec.SystemDesk.Core.ParameterListItem(item.Value, item.LinkInfo));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Inverse of ToSubstituteSeverity, with the same member pairs. Both switches must stay in
        /// step so that a round trip returns the original severity.
        /// </summary>
        private static torneTec.SystemDesk.Core.Severity ToRawSeverity(torneTec.CmnEcuConfigBaseServices.Messages.Severity severity)
        {
            switch (severity)
            {
                case torneTec.CmnEcuConfigBaseServices.Messages.Severity.NONE:
                    return torneTec.SystemDesk.Core.Severity.NONE;
                case torneTec.CmnEcuConfigBaseServices.Messages.Severity.INFO:
                    return torneTec.SystemDesk.Core.Severity.INFO;
                case torneTec.CmnEcuConfigBaseServices.Messages.Severity.ERROR:
                    return torneTec.SystemDesk.Core.Severity.ERROR;
                case torneTec.CmnEcuConfigBaseServices.Messages.Severity.FATAL:
                    return torneTec.SystemDesk.Core.Severity.FATAL;
                case torneTec.CmnEcuConfigBaseServices.Messages.Severity.INTERNAL_ERROR:
                    return torneTec.SystemDesk.Core.Severity.INTERNAL_ERROR;
                case torneTec.CmnEcuConfigBaseServices.Messages.Severity.IGNORE:
                    return torneTec.SystemDesk.Core.Severity.IGNORE;
                // As in the forward mapping, WARNING and any unlisted value arrive here.
                default:
                    return torneTec.SystemDesk.Core.Severity.WARNING;
            }
        }

        /// <summary>
        /// Inverse of ToSubstituteDialogFormat. FORMAT_INTERNAL again comes only through the
        /// default.
        /// </summary>
        private static torneTec.SystemDesk.Core.DialogFormat ToRawDialogFormat(torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat dialogFormat)
        {
            switch (dialogFormat)
            {
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.NONE:
                    return torneTec.SystemDesk.Core.DialogFormat.NONE;
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.FORMAT_RTE_SHERR:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_RTE_SHERR;
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.FORMAT_CCT_SHERR:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_CCT_SHERR;
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.FORMAT_SUCCESS:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_SUCCESS;
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.FORMAT_INFO:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_INFO;
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.FORMAT_ERROR:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_ERROR;
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.FORMAT_WARNING:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_WARNING;
                case torneTec.CmnEcuConfigBaseServices.Messages.DialogFormat.FORMAT_EXECUTION:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_EXECUTION;
                default:
                    return torneTec.SystemDesk.Core.DialogFormat.FORMAT_INTERNAL;
            }
        }
    }
}

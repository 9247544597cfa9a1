// Small working replacement for the wrapper base library's messages
// (torneTec.CmnEcuConfigBaseServices.Messages); not the library's own code.
namespace torneTec.CmnEcuConfigBaseServices.Messages
{
    using System.Collections.Generic;

    public enum Severity
    {
        NONE,
        INFO,
        WARNING,
        ERROR,
        FATAL,
        INTERNAL_ERROR,
        IGNORE
    }

    public enum DialogFormat
    {
        NONE,
        FORMAT_RTE_SHERR,
        FORMAT_CCT_SHERR,
        FORMAT_SUCCESS,
        FORMAT_INFO,
        FORMAT_ERROR,
        FORMAT_WARNING,
        FORMAT_EXECUTION,
        FORMAT_INTERNAL
    }

    public interface IParameterListItem
    {
        object Value { get; }

        string LinkInfo { get; }
    }

    public class MessageParameter : IParameterListItem
    {
        public MessageParameter(object value, string linkInfo)
        {
            this.Value = value;
            this.LinkInfo = linkInfo;
        }

        public object Value { get; }

        public string LinkInfo { get; }
    }

    public interface IMessage
    {
        Severity Severity { get; }

        DialogFormat DialogFormat { get; }

        int MainModuleNumber { get; }

        int SubModuleNumber { get; }

        int MessageCode { get; }

        string ModuleName { get; }

        IList<IParameterListItem> Parameters { get; }

        IList<IMessage> ChildMessages { get; }
    }

    public class BaseMessage : IMessage
    {
        public Severity Severity { get; set; }

        public DialogFormat DialogFormat { get; set; }

        public int MainModuleNumber { get; set; }

        public int SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public string ModuleName { get; set; }

        public IList<IParameterListItem> Parameters { get; } = new List<IParameterListItem>();

        public IList<IMessage> ChildMessages { get; } = new List<IMessage>();

        public void AddParameters(IList<IParameterListItem> parameters)
        {
            foreach (IParameterListItem parameter in parameters)
            {
                this.Parameters.Add(parameter);
            }
        }

        public void AddChildMessage(IMessage message)
        {
            this.ChildMessages.Add(message);
        }
    }
}

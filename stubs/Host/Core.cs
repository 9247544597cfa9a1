// Plain stand-in for the host tool's message types (torneTec.SystemDesk.Core); not the host's own code.
namespace torneTec.SystemDesk.Core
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

    /// <summary>
    /// One message parameter: its value and an optional link to the element it names.
    /// </summary>
    public interface IParameterListItem
    {
        object Value { get; }

        string LinkInfo { get; }
    }

    public class ParameterListItem : IParameterListItem
    {
        public ParameterListItem(object value, string linkInfo)
        {
            this.Value = value;
            this.LinkInfo = linkInfo;
        }

        public object Value { get; }

        public string LinkInfo { get; }
    }

    /// <summary>
    /// A message of the host: identified by module name, module numbers and code, with its
    /// parameters and child messages.
    /// </summary>
    public abstract class RawMessage
    {
        protected RawMessage(Severity severity)
        {
            this.Severity = severity;
        }

        public Severity Severity { get; }

        public string ModuleName { get; protected set; }

        public int MainModuleNumber { get; protected set; }

        public int SubModuleNumber { get; protected set; }

        public int MessageCode { get; protected set; }

        public DialogFormat DialogFormat { get; protected set; }

        public IList<IParameterListItem> Parameters { get; } = new List<IParameterListItem>();

        public IList<RawMessage> ChildMessages { get; } = new List<RawMessage>();

        public void AddParameter(string value)
        {
            this.Parameters.Add(new ParameterListItem(value, null));
        }

        public void AddParameters(ICollection<IParameterListItem> parameters)
        {
            foreach (IParameterListItem parameter in parameters)
            {
                this.Parameters.Add(parameter);
            }
        }

        public void AddChild(RawMessage child)
        {
            this.ChildMessages.Add(child);
        }
    }
}

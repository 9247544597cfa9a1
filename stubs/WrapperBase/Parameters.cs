// Small working replacement for the wrapper base library (torneTec.CmnEcuConfigBaseServices): the
// parameter objects behind a wrapper's properties; not the library's own code.
namespace torneTec.CmnEcuConfigBaseServices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public interface IParameterInfo
    {
        Guid SourceGuid { get; set; }
    }

    public interface IParametersInternal
    {
        List<ParameterBase> GetParameterValues();
    }

    /// <summary>
    /// One parameter value of a wrapper property, linked to its entity value by SourceGuid.
    /// </summary>
    public abstract class ParameterBase : IParameterInfo
    {
        protected ParameterBase(string propertyName)
        {
            this.PropertyName = propertyName;
        }

        public Guid SourceGuid { get; set; }

        public string PropertyName { get; }

        /// <summary>
        /// The value, or null while none is set.
        /// </summary>
        public abstract object GetParameterValue();
    }

    public class Parameter<T> : ParameterBase
    {
        private T value;

        private bool hasValue;

        public Parameter(string propertyName)
            : base(propertyName)
        {
        }

        public T Value
        {
            get
            {
                return this.value;
            }

            set
            {
                this.value = value;
                this.hasValue = true;
            }
        }

        public override object GetParameterValue()
        {
            return this.hasValue ? this.value : null;
        }
    }

    /// <summary>
    /// The values of a multi-value wrapper property.
    /// </summary>
    public class ParameterList<T> : Collection<Parameter<T>>, IParametersInternal
    {
        public List<ParameterBase> GetParameterValues()
        {
            return this.Cast<ParameterBase>().ToList();
        }
    }
}

// Small working replacement for the wrapper base library (torneTec.CmnEcuConfigBaseServices): wrapper
// containers, container lists, modules and their results; not the library's own code.
namespace torneTec.CmnEcuConfigBaseServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using torneTec.CmnEcuConfigBaseServices.Messages;

    public class ImportExportResult
    {
        public IList<IMessage> Messages { get; } = new List<IMessage>();

        public int Warnings { get; set; }

        public EnumImportExportResult Result
        {
            get { return this.Warnings == 0 ? EnumImportExportResult.Success : EnumImportExportResult.Warning; }
        }
    }

    public interface IContainerHome
    {
        IContainerHome[] Containers { get; }
    }

    /// <summary>
    /// Marks a list of container instances.
    /// </summary>
    public interface IMultiValueContainer
    {
    }

    public interface IUserAttributeProvider
    {
        IList<CustomStringAttribute> CustomStringAttributes { get; }

        IList<CustomFileAttribute> CustomFileAttributes { get; }
    }

    public class CustomStringAttribute
    {
        public CustomStringAttribute(ContainerBase owner, string name, string value)
        {
            this.Owner = owner;
            this.Name = name;
            this.Value = value;
        }

        public ContainerBase Owner { get; }

        public string Name { get; }

        public string Value { get; }
    }

    public class CustomFileAttribute
    {
        public CustomFileAttribute(ContainerBase owner, string name, string attributeValue)
        {
            this.Owner = owner;
            this.Name = name;
            this.AttributeValue = attributeValue;
        }

        public ContainerBase Owner { get; }

        public string Name { get; }

        public string AttributeValue { get; }
    }

    /// <summary>
    /// A wrapper container. Its definition reference is its class's [DefinitionRef], its
    /// sub-containers are the values of its properties marked with [PropertyType], and a new one
    /// is named after its definition's short name.
    /// </summary>
    public abstract class ContainerBase : IContainerHome, IUserAttributeProvider
    {
        private string name;

        protected ContainerBase()
        {
            this.name = ImportExportBase.GetShortName(this);
        }

        public EnumContainerType ContainerType { get; protected set; }

        public virtual EnumContainerType GenericContainerType
        {
            get { return this.ContainerType; }
        }

        public string Description { get; set; }

        public string AutosarUuid { get; set; }

        public string Author { get; set; }

        public Guid SourceGuid { get; set; }

        public string ChoiceEnumPropertyName { get; protected set; }

        public string Name
        {
            get { return this.GetName(); }
        }

        public virtual string DefinitionReference
        {
            get { return ImportExportBase.GetAttributeDefinitionRef(this); }
        }

        public IList<CustomStringAttribute> CustomStringAttributes { get; } = new List<CustomStringAttribute>();

        public IList<CustomFileAttribute> CustomFileAttributes { get; } = new List<CustomFileAttribute>();

        public virtual IContainerHome[] Containers
        {
            get
            {
                return this.GetType().GetProperties()
                    .Where(p => p.GetCustomAttribute<PropertyTypeAttribute>() != null)
                    .Select(p => p.GetValue(this) as IContainerHome)
                    .Where(c => c != null)
                    .ToArray();
            }
        }

        public string GetName()
        {
            return this.name;
        }

        public void SetName(string newName)
        {
            this.name = newName;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this);
        }
    }

    /// <summary>
    /// The instances of a multi-instance container; it has its elements' definition reference.
    /// </summary>
    public class ContainerList<T> : ContainerBase, IMultiValueContainer where T : ContainerBase, new()
    {
        public ContainerList()
        {
            this.ContainerType = EnumContainerType.MultiValue;
        }

        public IList<T> Items { get; } = new List<T>();

        public override EnumContainerType GenericContainerType
        {
            get { return new T().ContainerType; }
        }

        public override string DefinitionReference
        {
            get { return ImportExportBase.DefinitionRefOf(typeof(T)); }
        }

        public override IContainerHome[] Containers
        {
            get { return this.Items.ToArray<IContainerHome>(); }
        }

        public T AddNew(string name)
        {
            T item = new T();
            item.SetName(name);
            this.Items.Add(item);
            return item;
        }
    }

    public interface IModule
    {
        string DefinitionReference { get; set; }

        bool FullImport { get; set; }
    }

    /// <summary>
    /// A wrapper module. Its definition reference starts as its class's and is replaced by what an
    /// import sets; the interface it implements names what a plain import takes.
    /// </summary>
    public abstract class Module : ContainerBase, IModule
    {
        private readonly ModuleManager moduleManager = new ModuleManager();

        private string definitionReference;

        private int changeOperations;

        protected Module(Type implementedInterface)
        {
            this.ImplementedInterface = implementedInterface;
            this.definitionReference = this.DefinitionReference;
        }

        /// <summary>
        /// Raised when the outermost change operation ends.
        /// </summary>
        public event EventHandler ModuleChanged;

        string IModule.DefinitionReference
        {
            get { return this.definitionReference; }
            set { this.definitionReference = value; }
        }

        public string NamespaceURI { get; set; }

        public string RefinedModuleDefinition { get; set; }

        public string ImplementationRef { get; set; }

        public string ARPath { get; set; }

        public string QualifiedName { get; set; }

        public ImportExportResult ImportExportResult { get; set; }

        public bool FullImport { get; set; } = true;

        public Type ImplementedInterface { get; }

        public ModuleManager GetModuleManager()
        {
            return this.moduleManager;
        }

        public void BeginModuleChangedOperation()
        {
            this.changeOperations++;
        }

        public void EndModuleChangedOperation()
        {
            this.changeOperations--;
            if (this.changeOperations == 0)
            {
                this.ModuleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Keeps the targets of a module's instance references by path.
    /// </summary>
    public class ModuleManager
    {
        private readonly Dictionary<string, object> instanceRefTargetObjects = new Dictionary<string, object>();

        public void AddInstanceRefTargetObject(string path, object target)
        {
            this.instanceRefTargetObjects[path] = target;
        }
    }
}

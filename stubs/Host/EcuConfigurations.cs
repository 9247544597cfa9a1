// Plain stand-in for the host tool's entity model of projects and ECU configurations
// (torneTec.SystemDesk.Entities.*); not the host's own code. Its lists are live: AddNew... creates the
// child with its definition reference and owner, Delete and Remove... take it out again.
namespace torneTec.SystemDesk.Entities.EcuConfigurations.Core
{
    public enum ParameterType
    {
        BOOLEAN,
        NUMERICAL,
        INTEGER,
        FLOAT,
        HEXBIN,
        XML,
        ENUMERATED,
        UBYTE,
        VUBYTE,
        VAR_VUBYTE,
        VAR_BOOL,
        VAR_F32,
        VAR_UWORD,
        ULONG
    }

    public enum ReferenceTypeEnum
    {
        DefinitionRef,
        InstanceRef,
        SymbolicNameRef,
        ChoiceReferenceRef,
        ParameterRef,
        VARIATION_POINT_PROXY,
        VARIATION_POINT
    }
}

namespace torneTec.SystemDesk.Entities.EcuConfigurations
{
    using System.Collections.Generic;
    using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
    using torneTec.SystemDesk.Entities.EntityFoundation;
    using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;
    using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;

    public class ModuleConfiguration : Namespace, IDefinitionReference
    {
        public ModuleConfiguration()
        {
            this.Container = new EntityList<EcuConfigurationContainer>(this);
        }

        public string DefinitionReference { get; set; }

        public string Description { get; set; }

        public string AutosarUUID { get; set; }

        public string Author { get; set; }

        public string RefinedModuleDef { get; set; }

        public ImplementationEntityValue ModuleDescription { get; set; }

        public string ARPath
        {
            get { return this.QualifiedName.FullPath; }
        }

        public IEntityList<EcuConfigurationContainer> Container { get; }

        public override IEnumerable<NamedEntity> OwnedMembers
        {
            get { return this.Container; }
        }

        public EcuConfigurationContainer AddNewContainer(string definitionReference)
        {
            EcuConfigurationContainer container = new EcuConfigurationContainer(definitionReference);
            this.Container.Add(container);
            return container;
        }

        public bool RemoveContainer(EcuConfigurationContainer container)
        {
            return this.Container.Remove(container);
        }
    }

    /// <summary>
    /// A container value: named after the last part of its definition reference until renamed.
    /// </summary>
    public class EcuConfigurationContainer : Namespace, IDefinitionReference
    {
        internal EcuConfigurationContainer(string definitionReference)
        {
            this.DefinitionReference = definitionReference;
            this.Name = definitionReference.Substring(definitionReference.LastIndexOf('/') + 1);
            this.SubContainers = new EntityList<EcuConfigurationContainer>(this);
            this.ParameterValues = new EntityList<ParameterValue>(this);
            this.ReferenceValues = new EntityList<ReferenceValue>(this);
        }

        public string DefinitionReference { get; }

        public string Description { get; set; }

        public string Author { get; set; }

        public string AutosarUUID { get; set; }

        public bool IsChoiceContainer { get; set; }

        public IEntityList<EcuConfigurationContainer> SubContainers { get; }

        public IEntityList<ParameterValue> ParameterValues { get; }

        public IEntityList<ReferenceValue> ReferenceValues { get; }

        public override IEnumerable<NamedEntity> OwnedMembers
        {
            get { return this.SubContainers; }
        }

        /// <summary>
        /// A container keeps its name when the new one is empty.
        /// </summary>
        public bool TrySetName(string name)
        {
            if (string.IsNullOrEmpty(name) || name == this.Name)
            {
                return false;
            }

            this.Name = name;
            return true;
        }

        public bool TrySetDescription(string description)
        {
            if (description == this.Description)
            {
                return false;
            }

            this.Description = description;
            return true;
        }

        public bool TrySetAutosarUUID(string uuid)
        {
            if (uuid == this.AutosarUUID)
            {
                return false;
            }

            this.AutosarUUID = uuid;
            return true;
        }

        public bool TrySetAuthor(string author)
        {
            if (author == this.Author)
            {
                return false;
            }

            this.Author = author;
            return true;
        }

        public EcuConfigurationContainer AddNewSubContainer(string definitionReference)
        {
            EcuConfigurationContainer container = new EcuConfigurationContainer(definitionReference);
            this.SubContainers.Add(container);
            return container;
        }

        public bool RemoveSubContainer(EcuConfigurationContainer container)
        {
            return this.SubContainers.Remove(container);
        }

        public ParameterValue AddNewParameterValue(string definitionReference)
        {
            ParameterValue value = new ParameterValue(definitionReference);
            this.ParameterValues.Add(value);
            return value;
        }

        public ReferenceValue AddNewReferenceValue(string definitionReference)
        {
            ReferenceValue value = new ReferenceValue(definitionReference);
            this.ReferenceValues.Add(value);
            return value;
        }
    }

    /// <summary>
    /// A parameter value as text. A new value's EmbeddedType is the enum's first member: this
    /// stand-in has no parameter definitions to take it from.
    /// </summary>
    public class ParameterValue : BaseElement, IDefinitionReference
    {
        internal ParameterValue(string definitionReference)
        {
            this.DefinitionReference = definitionReference;
        }

        public string DefinitionReference { get; }

        public string ValueString { get; set; }

        public ParameterType EmbeddedType { get; set; }

        public void Delete()
        {
            ((EcuConfigurationContainer)this.Owner).ParameterValues.Remove(this);
        }
    }

    public class ReferenceValue : BaseElement, IDefinitionReference
    {
        internal ReferenceValue(string definitionReference)
        {
            this.DefinitionReference = definitionReference;
        }

        public string DefinitionReference { get; }

        public ReferenceTypeEnum ReferenceType { get; set; }

        public ValueReference ValueReference { get; } = new ValueReference();

        public void Delete()
        {
            ((EcuConfigurationContainer)this.Owner).ReferenceValues.Remove(this);
        }
    }

    /// <summary>
    /// The target of a reference value: its path, and the element once resolved.
    /// </summary>
    public class ValueReference
    {
        public string TargetPath { get; set; }

        public INamedEntity TargetObject { get; set; }
    }
}

namespace torneTec.SystemDesk.Entities.Systems
{
    using torneTec.SystemDesk.Entities.EcuConfigurations;
    using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;

    public class EcuConfiguration : NamedEntity
    {
        public EcuConfiguration()
        {
            this.Modules = new EntityList<ModuleConfiguration>(this);
        }

        public IEntityList<ModuleConfiguration> Modules { get; }
    }
}

namespace torneTec.SystemDesk.Entities.SoftwareSystems.Implementation
{
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;

    /// <summary>
    /// The implementation description of a module.
    /// </summary>
    public class ImplementationEntityValue : NamedEntity
    {
    }
}

namespace torneTec.SystemDesk.Entities.Projects
{
    using System.Collections.Generic;
    using System.Linq;
    using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;

    /// <summary>
    /// A project: its root package has no name and holds the project's top-level packages, which
    /// are therefore the project's own members.
    /// </summary>
    public class Project : Namespace
    {
        public Project(string name)
        {
            this.Name = name;
            this.RootPackage = new Package { Owner = this };
        }

        public Package RootPackage { get; }

        public override IEnumerable<NamedEntity> OwnedMembers
        {
            get { return this.RootPackage.OwnedMembers; }
        }
    }

    public class Package : Namespace
    {
        public Package()
        {
            this.SubPackages = new EntityList<Package>(this);
            this.Groups = new EntityList<PackageGroup>(this);
        }

        public IEntityList<Package> SubPackages { get; }

        public IEntityList<PackageGroup> Groups { get; }

        public override IEnumerable<NamedEntity> OwnedMembers
        {
            get { return this.SubPackages.Concat(this.Groups.SelectMany(g => g.PackageElements).OfType<NamedEntity>()); }
        }
    }

    /// <summary>
    /// A group of a package's elements.
    /// </summary>
    public class PackageGroup : BaseElement
    {
        public PackageGroup()
        {
            this.PackageElements = new EntityList<IBaseElement>(this);
        }

        public IEntityList<IBaseElement> PackageElements { get; }
    }
}

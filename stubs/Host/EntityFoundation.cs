// Plain stand-in for the host tool's entity foundation (torneTec.SystemDesk.Entities.EntityFoundation.*):
// elements with ids, owners, names, slash paths and custom attributes; not the host's own code.
namespace torneTec.SystemDesk.Entities.EntityFoundation
{
    /// <summary>
    /// An element configured after a definition, which it names by path.
    /// </summary>
    public interface IDefinitionReference
    {
        string DefinitionReference { get; }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.CustomAttributes
{
    public class StringAttribute
    {
        public string Name { get; set; }

        public string AttributeValue { get; set; }
    }

    public class CustomFileAttribute
    {
        public string Name { get; set; }

        public string AttributeValue { get; set; }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;

    public interface IEntityList<T> : IList<T>
    {
    }

    /// <summary>
    /// A live list of child elements: adding an element makes the list's owner its owner, removing
    /// it takes it out of the model.
    /// </summary>
    public class EntityList<T> : Collection<T>, IEntityList<T> where T : IBaseElement
    {
        private readonly BaseElement owner;

        public EntityList(BaseElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is BaseElement element)
            {
                element.Owner = this.owner;
                element.Removed = false;
            }
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is BaseElement element)
            {
                element.Owner = null;
                element.Removed = true;
            }

            base.RemoveItem(index);
        }
    }
}

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    using System;
    using System.Collections.Generic;
    using torneTec.SystemDesk.Entities.EntityFoundation.CustomAttributes;

    public interface IBaseElement
    {
        Guid Id { get; }
    }

    /// <summary>
    /// An element of the model: a new id per element, its owner, and its custom attributes, whose
    /// lists stay null until InitializeCustomAttributes creates them.
    /// </summary>
    public class BaseElement : IBaseElement
    {
        public Guid Id { get; } = Guid.NewGuid();

        public BaseElement Owner { get; internal set; }

        /// <summary>
        /// Set once the element was taken out of its owner's list.
        /// </summary>
        internal bool Removed { get; set; }

        public IList<StringAttribute> CustomStringAttributes { get; private set; }

        public IList<CustomFileAttribute> CustomFileAttributes { get; private set; }

        public void InitializeCustomAttributes()
        {
            this.CustomStringAttributes = new List<StringAttribute>();
            this.CustomFileAttributes = new List<CustomFileAttribute>();
        }

        public void ClearCustomStringAttributes()
        {
            this.CustomStringAttributes?.Clear();
        }

        public void ClearCustomFileAttributes()
        {
            this.CustomFileAttributes?.Clear();
        }

        /// <summary>
        /// An element that was removed from the model takes no new attributes.
        /// </summary>
        public bool CheckAddNewCustomStringAttribute()
        {
            return !this.Removed;
        }

        public bool CheckAddNewCustomFileAttribute()
        {
            return !this.Removed;
        }

        public StringAttribute AddNewCustomStringAttribute()
        {
            StringAttribute attribute = new StringAttribute();
            this.CustomStringAttributes.Add(attribute);
            return attribute;
        }

        public CustomFileAttribute AddNewCustomFileAttribute()
        {
            CustomFileAttribute attribute = new CustomFileAttribute();
            this.CustomFileAttributes.Add(attribute);
            return attribute;
        }
    }

    public interface INamedEntity : IBaseElement
    {
        string Name { get; }

        QualifiedName QualifiedName { get; }
    }

    public class NamedEntity : BaseElement, INamedEntity
    {
        public string Name { get; set; }

        public QualifiedName QualifiedName
        {
            get { return new QualifiedName(this); }
        }
    }

    /// <summary>
    /// A named element that holds named children.
    /// </summary>
    public abstract class Namespace : NamedEntity
    {
        public abstract IEnumerable<NamedEntity> OwnedMembers { get; }
    }

    /// <summary>
    /// The slash path of an element: the names of the namespaces above it, from the project's
    /// top-level packages down, and its own name. The project's root package has no name in it,
    /// and owners that are no namespace (an ECU configuration, a package group) add none, so a
    /// module configuration's path is its package's path and its name.
    /// </summary>
    public class QualifiedName
    {
        private readonly NamedEntity entity;

        public QualifiedName(NamedEntity entity)
        {
            this.entity = entity;
        }

        public string FullPath
        {
            get
            {
                BaseElement owner = this.entity.Owner;
                while (owner != null && !(owner is Namespace))
                {
                    owner = owner.Owner;
                }

                if (owner == null)
                {
                    return "/" + this.entity.Name;
                }

                if (owner is torneTec.SystemDesk.Entities.Projects.Project)
                {
                    // the entity is the project's root package
                    return string.Empty;
                }

                return ((Namespace)owner).QualifiedName.FullPath + "/" + this.entity.Name;
            }
        }
    }
}

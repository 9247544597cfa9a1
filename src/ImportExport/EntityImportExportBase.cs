/*
 * Provides static helpers shared by entity import and export. They map a parameter type attribute
 * onto a ParameterValue's embedded type, resolve slash-separated reference paths to named entities
 * in a project, and collect messages. Reference resolution starts from any element, climbs to its
 * owning Project, and tries a package-based lookup before one that begins with the project name.
 * Messages go into one static ImportExportResult shared by every caller. InitResult must run
 * before SendMessage is first used, and each later call starts a new, empty result.
 */
namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.ImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using torneTec.CmnEcuConfigBaseServices;
    using torneTec.CmnEcuConfigBaseServices.Messages;
    using torneTec.SystemDesk.Core;
    using torneTec.SystemDesk.Entities.EcuConfigurations;
    using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
    using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
    using torneTec.SystemDesk.Entities.EntityFoundation.Core;
    using torneTec.SystemDesk.Entities.Projects;
    using torneTec.SystemDesk.Entities.Systems;
    using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.Messages;

    /// <summary>
    /// A ImportExport - class for the ImportExport service
    /// </summary>
    public class EntityImportExportBase
    {
        /// <summary>
        /// Because this field is static, one result is shared by all callers. It stays null until
        /// InitResult or the Result setter assigns it.
        /// </summary>
        private static ImportExportResult result;

        /// <summary>
        /// Only seven parameter types set EmbeddedType. The types listed without an assignment
        /// leave the value untouched, and any other enum member throws, so a new EnumParameterType
        /// must be added to one of these two groups.
        /// </summary>
        public static void SetEmbeddedType(ParameterValue parameterValue, ParameterTypeAttribute parameterTypeAttr)
        {
            switch (parameterTypeAttr.ParameterType)
            {
                case EnumParameterType.UBYTE:
                    parameterValue.EmbeddedType = torneTec.SystemDesk.Entities.EcuConfigurations.Core.ParameterType.UBYTE;
                    break;
                case EnumParameterType.VUBYTE:
                    parameterValue.EmbeddedType = torneTec.SystemDesk.Entities.EcuConfigurations.Core.ParameterType.VUBYTE;
                    break;
                case EnumParameterType.VAR_VUBYTE:
                    parameterValue.EmbeddedType = torneTec.SystemDesk.Entities.EcuConfigurations.Core.ParameterType.VAR_VUBYTE;
                    break;
                case EnumParameterType.VAR_BOOL:
                    parameterValue.EmbeddedType = torneTec.SystemDesk.Entities.EcuConfigurations.Core.ParameterType.VAR_BOOL;
                    break;
                case EnumParameterType.VAR_F32:
                    parameterValue.EmbeddedType = torneTec.SystemDesk.Entities.EcuConfigurations.Core.ParameterType.VAR_F32;
                    break;
                case EnumParameterType.VAR_UWORD:
                    parameterValue.EmbeddedType = torneTec.SystemDesk.Entities.EcuConfigurations.Core.ParameterType.VAR_UWORD;
                    break;
                case EnumParameterType.ULONG:
                    parameterValue.EmbeddedType = torneTec.SystemDesk.Entities.EcuConfigurations.Core.ParameterType.ULONG;
                    break;
                case EnumParameterType.STRING:
                case EnumParameterType.SW_INSTANCE:
                case EnumParameterType.NUMBER:
                case EnumParameterType.DERIVATIVED:
                case EnumParameterType.VUQWORD:
                case EnumParameterType.isIgnoredType:
                    break;
                default:
                    throw new Exception("Programming error: unhandled EnumParameterType");
            }
        }

        /// <summary>
        /// Sets each ReferenceValue's target to the entity its path resolves to, and a path that
        /// does not resolve leaves the target as it was. When a module is given, every path is also
        /// registered with its module manager together with the resolved entity, which is null for
        /// unresolved paths.
        /// </summary>
        public static void ResolveReferences(IModule module, Dictionary<ReferenceValue, string> referenceValues)
        {
            ModuleManager moduleManager = null;
            if (module != null)
            {
                moduleManager = (module as Module).GetModuleManager();
            }

            INamedEntity namedEntity;
            foreach (KeyValuePair<ReferenceValue, string> reference in referenceValues)
            {
                namedEntity = ResolveReference(reference.Key, reference.Value);
                if (namedEntity != null)
                {
                    reference.Key.ValueReference.TargetObject = namedEntity;
                }

                if (moduleManager != null)
                {
                    moduleManager.AddInstanceRefTargetObject(reference.Value, namedEntity);
                }
            }
        }

        /// <summary>
        /// When the start element is null or the path is empty, an error message is sent and null
        /// is returned. Otherwise the result is the first full match of two lookup strategies, or
        /// null with no message when neither strategy matches every segment.
        /// </summary>
        public static INamedEntity ResolveReference(BaseElement anyEntity, string path)
        {
            if (anyEntity == null)
            {
                SendMessage(new NoReferenceErrorMessage(path));
                return null;
            }

            if (string.IsNullOrEmpty(path))
            {
                SendMessage(new NoPathReferenceErrorMessage(path));
                return null;
            }

            // check if the elements exists in the aggregation - tree that belongs to the project
            // because the child container may be outside of the project
            while (!(anyEntity is Project))
            {
                anyEntity = anyEntity.Owner;
            }

            Project project = anyEntity as Project;
            // A leading slash is dropped so that "/A/B" and "A/B" split into the same segments.
            if (path.StartsWith("/"))
            {
                path = path.Substring(1);
            }

            // Split returns at least one segment, so splitPath[0] exists for the first loop pass
            // and for the project-name check.
            string[] splitPath = path.Split('/');
            int i = 0;

            // search the named element in the root package only (with the combination of packages)
            Package findPackage = project.RootPackage;
            // Descends from the root package through sub-packages, one segment per step, until a
            // segment names no sub-package. Afterwards i holds the number of matched segments.
            do
            {
                Package foundPackage = findPackage.SubPackages.FirstOrDefault(p => p.Name == splitPath[i]);
                if (foundPackage == null)
                {
                    break;
                }

                findPackage = foundPackage;
                i++;
            } 
            while (i < splitPath.Length);

            if (i == splitPath.Length)
            {
                // reference is a package path
                return findPackage;
            }

            // This runs only when at least one segment matched a package. Take /P1/P2/X/Y, where
            // P1 and P2 are packages, X is a namespace in a group of P2 and Y is a namespace owned
            // by X. The package loop stops with i = 2, X is found here and i becomes 3, then Y is
            // found among X's members and i reaches 4, so Y is returned.
            if (findPackage != project.RootPackage)
            {
                var secondLevelElement = SearchElementInGroups(findPackage, splitPath[i]);

                if (secondLevelElement != null)
                {
                    i++;
                    if (i == splitPath.Length)
                    {
                        return secondLevelElement;
                    }
                    else if (secondLevelElement is Namespace)
                    {
                        Namespace searchInNamespace = (Namespace)secondLevelElement;
                        do
                        {
                            var foundElement = searchInNamespace.OwnedMembers.FirstOrDefault(p => p.Name == splitPath[i]);
                            // Only Namespace members are followed here. A segment that names a
                            // non-namespace member ends the loop early, and the path falls through
                            // to the project-name strategy.
                            if (foundElement == null || !(foundElement is Namespace))
                            {
                                break;
                            }

                            searchInNamespace = (Namespace)foundElement;
                            i++;
                        } 
                        while (i < splitPath.Length);

                        if (i == splitPath.Length)
                        {
                            return searchInNamespace;
                        }
                    }
                }
            }

            // The second strategy restarts from the first segment, so the package attempt leaves
            // no effect on it.
            i = 0;

            // search the named element starting with the project name (exclusion: project name element from a to xml exported project)
            if (project.Name == splitPath[i])
            {
                i++;
                if (i == splitPath.Length)
                {
                    return project;
                }

                // The project acts as the first namespace. The last segment may name any member,
                // but every earlier one must be a Namespace; otherwise the loop ends with i short
                // of the length and null is returned.
                Namespace searchInNamespace = project;
                NamedEntity foundElement;
                do
                {
                    foundElement = searchInNamespace.OwnedMembers.FirstOrDefault(p => p.Name == splitPath[i]);
                    if (foundElement == null)
                    {
                        break;
                    }

                    i++;
                    searchInNamespace = foundElement as Namespace;
                } 
                while (i < splitPath.Length && searchInNamespace != null);

                if (i == splitPath.Length)
                {
                    return foundElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans groups and their elements in order and returns the first NamedEntity with the
        /// given name. An EcuConfiguration whose own name does not match is also searched for a
        /// module configuration of that name. Returns null when nothing matches.
        /// </summary>
        private static NamedEntity SearchElementInGroups(Package package, string name)
        {
            foreach (var packageGroup in package.Groups)
            {
                foreach (IBaseElement element in packageGroup.PackageElements)
                {
                    NamedEntity namedEntity = element as NamedEntity;
                    if (namedEntity != null && namedEntity.Name == name)
                    {
                        return namedEntity;
                    }
                    else if (element is EcuConfiguration)
                    {
                        EcuConfiguration ecuConfiguration = element as EcuConfiguration;
                        IEntityList<ModuleConfiguration> modules = ecuConfiguration.Modules;
                        var module = modules.FirstOrDefault(p => p.Name == name);
                        if (module != null)
                        {
                            return module;
                        }
                    }
                }
            }

            return null;
        }

        public static void InitResult()
        {
            result = new ImportExportResult();
        }

        public static ImportExportResult Result
        {
            get
            {
                return result;
            }

            set
            {
                result = value;
            }
        }

        /// <summary>
        /// Converts the raw message to the IMessage form before storing it. This requires result to
        /// be set already.
        /// </summary>
        public static void SendMessage(RawMessage message)
        {
            result.Messages.Add(message.ToSubstituteMessage());
        }
    }
}

/*
 * Copies the data of a wrapper module into a ModuleConfiguration entity tree and brings that tree
 * in line with the wrapper. Export first resets the static state shared by the recursion: the list
 * of pending references and the AUTOSAR version parsed from the module's namespace URI. It then
 * copies the module-level attributes and walks the wrapper containers. ExportContainerList routes
 * choice, multi-value and plain containers. ExportContainerBase finds or creates the matching
 * entity container, copies its attributes, parameters and references, and recurses into the
 * children. At each level an EntityContainer helper records which entity containers the wrapper
 * claimed under each definition ref, so RemoveUnusedContainer can delete unclaimed ones
 * afterwards. Parameter and reference values are matched by SourceGuid. References whose targets
 * are still unresolved are resolved after the whole tree has been written. Failures are counted as
 * warnings and do not stop the export.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.CustomAttributes;
using torneTec.SystemDesk.Entities.SoftwareSystems.Implementation;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.ImportExport;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.Messages;
using torneTec.CmnEcuConfigBaseServices;

namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport
{
    /// <summary>
    /// Holds the state of one export run in static fields. Export reassigns both fields before the
    /// recursion reads them, so each run starts with an empty pending-reference dictionary and its
    /// own version.
    /// </summary>
    public static class EntityExport
    {
        /// <summary>
        /// Used by recursion to collect ReferenceValues without ValueReference that need to be resolved.
        /// </summary>
        static Dictionary<ReferenceValue, string> _referencesToBeResolved = null;

        /// <summary>
        /// The Autosar Version of the Module
        /// </summary>
        internal static VersionNumber AutosarVersion = null;


        /// <summary>
        /// Exports the wrapper module into the module configuration entity.
        /// </summary>
        /// <param name="moduleConfiguration">The module configuration entity to be updated.</param>
        /// <param name="module">The wrapper module providing the data.</param>
        /// <returns>The result of the export.</returns>
        public static EnumImportExportResult Export(ModuleConfiguration moduleConfiguration, IModule module)
        {
            // Returns Aborted before any state is reset. The static fields therefore keep whatever
            // the previous run left in them.
            if (moduleConfiguration == null || module == null)
                return EnumImportExportResult.Aborted;

            // A namespace URI is required because it is parsed into AutosarVersion below. The
            // choice handling needs that version. An empty URI throws instead of returning
            // Aborted.
            if (String.IsNullOrEmpty(((Module)module).NamespaceURI))
                throw new Exception("Namespace not set");

            // SetEntityRefParameterValue fills this dictionary during the recursion, and
            // ResolveReferences consumes it once the whole tree is exported.
            _referencesToBeResolved = new Dictionary<ReferenceValue, string>();

            // ExportChoiceMultiValueContainer compares this version with "3.0.0" to decide whether
            // a choice container gets its own entity container.
            AutosarVersion = new VersionNumber(((Module)module).NamespaceURI);

            // Called before any export step, because the steps below add warnings to
            // EntityImportExportBase.Result and that result is stored on the module and returned
            // at the end.
            EntityImportExportBase.InitResult();

            string pathShort = ImportExportBase.GetAttributeDefinitionRef(module);

            // The name is fetched through reflection via GetName. A null result leaves the entity
            // name untouched.
            object objectShortName = Reflector.CallMethod(module, "GetName", new object[] { });

            if (objectShortName != null)
            {
                // Each attribute is written only when it differs under an invariant-culture
                // comparison, so unchanged values are not rewritten. The same pattern repeats for
                // the attributes below.
                if (moduleConfiguration.Name == null || !moduleConfiguration.Name.Equals(
                    objectShortName.ToString(), StringComparison.InvariantCulture))
                {
                    moduleConfiguration.Name = objectShortName.ToString();
                }
            }

            // The 'as string' cast turns any non-string result into null, and null skips the
            // update. An empty description, unlike an empty author, is still written.
            string desc = Reflector.GetProperty(module, "Description") as string;
            if (desc != null)
            {
                if (moduleConfiguration.Description == null || !moduleConfiguration.Description.Equals(
                    desc, StringComparison.InvariantCulture))
                {
                    moduleConfiguration.Description = desc;
                }
            }

            // Like the description, the UUID is only checked for null, so an empty string replaces
            // the current value.
            string uuid = Reflector.GetProperty(module, "AutosarUuid") as string;
            if (uuid != null)
            {
                if (moduleConfiguration.AutosarUUID == null || !moduleConfiguration.AutosarUUID.Equals(
                    uuid, StringComparison.InvariantCulture))
                {
                    moduleConfiguration.AutosarUUID = uuid;
                }
            }

            // Author is copied only when non-empty. An empty wrapper author keeps whatever the
            // entity already has.
            string author = ((Module)module).Author;
            if (!string.IsNullOrEmpty(author))
            {
                if (moduleConfiguration.Author == null || !moduleConfiguration.Author.Equals(
                    author, StringComparison.InvariantCulture))
                {
                    moduleConfiguration.Author = author;
                }
            }


            // As with Author, an empty refined module definition leaves the entity value
            // unchanged.
            string moduleDef = ((Module)module).RefinedModuleDefinition;
            if (!String.IsNullOrEmpty(moduleDef))
            {
                if (moduleConfiguration.RefinedModuleDef == null || !moduleConfiguration.RefinedModuleDef.Equals(
                    moduleDef, StringComparison.InvariantCulture))
                {
                    moduleConfiguration.RefinedModuleDef = moduleDef;
                }
            }

            // The implementation reference is resolved as a path. When the resolved object is not
            // an ImplementationEntityValue, the 'as' cast stores null in ModuleDescription. An
            // empty reference skips this step and keeps the old description.
            string implName = ((Module)module).ImplementationRef;
            if (!String.IsNullOrEmpty(implName))
            {
                moduleConfiguration.ModuleDescription = EntityImportExportBase.ResolveReference(moduleConfiguration, implName) as ImplementationEntityValue;
            }

            // Replaces the module's custom attributes with the wrapper's. Module-level containers
            // are then exported through a helper bound to the module configuration, and unclaimed
            // top-level containers are removed.
            ExportCustomAttributes(module as IUserAttributeProvider, moduleConfiguration);
            

            /* Set container helper. */
            EntityContainer containerHelper = new EntityContainer(moduleConfiguration, (IContainerHome)module);

            /* Export all child containers and all child components. */
            ExportContainerList(((Module)module).Containers, containerHelper);

            /* Remove all not used containers (not referenced by the wrapper module). */
            RemoveUnusedContainer(containerHelper);

            // Runs only after every container, parameter and reference has been written. The paths
            // queued during the walk can then be resolved against the finished tree.
            EntityImportExportBase.ResolveReferences(module, _referencesToBeResolved);

            ((Module)module).ImportExportResult = EntityImportExportBase.Result;

            // The returned status is the Result field of the shared result that was just stored on
            // the module.
            return ((Module)module).ImportExportResult.Result;
        }


        /// <summary>
        /// Choice containers are tested first, so a choice container that also implements
        /// IMultiValueContainer still goes through the choice path. A multi-value wrapper adds no
        /// level of its own. Its children are exported against the same helper, so they become
        /// siblings in the current entity container.
        /// </summary>
        private static void ExportContainerList(System.Collections.Generic.IEnumerable<IContainerHome> containerList,
            EntityContainer containerHelper)
        {
            foreach (IContainerHome container in containerList)
            {
                // The choice path builds the combined definition ref and registers the selected
                // child itself, so it does not go through the RequiredSubContainers filter used
                // for plain containers.
                if (((ContainerBase)container).ContainerType.Equals(EnumContainerType.ChoiceContainer))
                {
                    ExportChoiceMultiValueContainer(container, containerHelper);
                }
                else if (container is IMultiValueContainer)
                {
                    ExportContainerList(container.Containers, containerHelper);
                    continue;
                }
                else
                {
                    // ok to export a container now
                    ExportContainerBase(container, containerHelper);
                }
            }
        }

        /// <summary>
        /// A plain container is exported only when its definition ref is a key of
        /// RequiredSubContainers. Refs listed only as choice containers, or left out of
        /// GetSupportedDefRefs by FullImport and DoImport, are skipped without a warning.
        /// </summary>
        private static void ExportContainerBase(IContainerHome container, EntityContainer containerHelper)
        {            
            // ok to export a container now
            string definitionRef = ImportExportBase.GetAttributeDefinitionRef(container);

            if (containerHelper.RequiredSubContainers.ContainsKey(definitionRef))
            {                    
                ExportContainerBase(container, containerHelper, definitionRef);
            }           
        }

        /// <summary>
        /// Finds or creates the entity container, copies its attributes and registers it under
        /// definitionRef so the parent's RemoveUnusedContainer keeps it. It then exports parameters
        /// and references and recurses into the children. It returns null only when
        /// GetOrCreateContainer failed, and the container is then skipped entirely.
        /// </summary>
        private static EcuConfigurationContainer ExportContainerBase(IContainerHome container, EntityContainer containerHelper, string definitionRef)
        {
            EcuConfigurationContainer entityContainer = null;

            // On failure, a warning is counted and processing continues. If GetOrCreateContainer
            // itself threw, entityContainer stays null and the container is skipped.
            try
            {
                /* set container name properties */
                string desc = ((ContainerBase)container).Description;
                // The wrapper is assumed to be a ContainerBase. A wrapper of another type makes
                // the cast throw, which ends in the catch as a warning.
                entityContainer = GetOrCreateContainer(containerHelper, (ContainerBase)container);
                entityContainer.TrySetDescription(desc);

                // UUID and author use the Try setters only for non-empty values, so empty wrapper
                // values keep the entity values.
                string uuid = ((ContainerBase)container).AutosarUuid;
                if (!string.IsNullOrEmpty(uuid))
                {
                    entityContainer.TrySetAutosarUUID(uuid);
                }

                string author = ((ContainerBase)container).Author;
                if (!string.IsNullOrEmpty(author))
                {
                    entityContainer.TrySetAuthor(author);
                }

                // Clears and refills the custom attributes, as at module level.
                ExportCustomAttributes((ContainerBase)container, entityContainer);

                // The sub-container dictionary is tried first, then the choice dictionary. If
                // definitionRef is a key of neither, nothing is recorded. For choice children the
                // key is the combined ref built by ExportChoiceMultiValueContainer.
                if (containerHelper.RequiredSubContainers.TryGetValue(definitionRef, out List<EcuConfigurationContainer> entitySubContainers)
                    || containerHelper.RequiredChoiceContainers.TryGetValue(definitionRef, out entitySubContainers))
                {
                    entitySubContainers.Add(entityContainer);
                }
            }
            catch
            {
                EntityImportExportBase.SendMessage(new ExportSubContainerErrorMessage());
                EntityImportExportBase.Result.Warnings++;
            }

            // Null here means the lookup or creation failed, so parameters and children are not
            // exported.
            if (entityContainer == null)
            {
                return null;
            }

            // Parameters and references are written before the children are visited.
            ExportParametersAndReferences(container, entityContainer);

            /* Export all child containers and all child components. */
            EntityContainer childContainerHelper = new EntityContainer(entityContainer, container);
            // The child helper tracks claims for this entity container's own sub-containers. Its
            // cleanup after the loop only affects this level, never the parent's list.
            ExportContainerList(container.Containers, childContainerHelper);            

            /* Remove all not used containers (not referenced by the wrapper module). */
            RemoveUnusedContainer(childContainerHelper);

            return entityContainer;
        }

        /// <summary>
        /// Reads the selected choice by reflection from an enum property. If ChoiceEnumPropertyName
        /// is empty, the name is "Choice" plus the last part of the definition ref, so a last part
        /// Foo reads property ChoiceFoo. From version 3.0.0 on, the choice gets its own entity
        /// container and the selected child goes beneath it. Below that, the child is exported
        /// straight into the parent's helper. Returns the combined definition ref, or empty when
        /// the setup failed.
        /// </summary>
        private static string ExportChoiceMultiValueContainer(IContainerHome container, EntityContainer containerHelper)
        {
            string definitionRef = string.Empty;
            string definitionRefChoiceContainer = string.Empty;
            object choice = null;
            // Starts as the parent's helper. Below version 3.0.0 it is never replaced, so selected
            // children land at the parent's level.
            EntityContainer childContainerHelper = containerHelper;
            EcuConfigurationContainer choiceTypeContainer = null;
            
            try
            {
                definitionRef = ImportExportBase.GetAttributeDefinitionRef(container);

                string choiceEnumPropertyName = ((ContainerBase)container).ChoiceEnumPropertyName;
                if (string.IsNullOrEmpty(choiceEnumPropertyName))
                {
                    string lastDefinitionRefPart = ImportExportBase.GetLastDefinitionRefPart(definitionRef);
                    choiceEnumPropertyName = "Choice" + lastDefinitionRefPart;
                }

                choice = Reflector.GetProperty(container, choiceEnumPropertyName);

                // CompareTo returning zero or more means the module's version is at least 3.0.0.
                if (AutosarVersion.CompareTo("3.0.0") >= 0)
                {                   
                    // The choice container is found or created like any other container. It is
                    // only registered as claimed later, when a child matching the choice is found.
                    choiceTypeContainer = GetOrCreateContainer(containerHelper, (ContainerBase)container);
                    childContainerHelper = new EntityContainer(choiceTypeContainer, container);

                    choiceTypeContainer.IsChoiceContainer = true;
                    string desc = Reflector.GetProperty(container, "Description") as string;
                    // The description is written only when present and different. The author is
                    // written only when non-empty and different, as in Export.
                    if (desc != null && (choiceTypeContainer.Description == null || !choiceTypeContainer.Description.Equals(desc, StringComparison.InvariantCulture)))
                    {
                        choiceTypeContainer.Description = desc;
                    }

                    string author = ((ContainerBase)container).Author;
                    if (!string.IsNullOrEmpty(author) && (choiceTypeContainer.Author == null || !choiceTypeContainer.Author.Equals(author, StringComparison.InvariantCulture)))
                    {
                        choiceTypeContainer.Author = author;
                    }

                    ExportCustomAttributes(container as IUserAttributeProvider, choiceTypeContainer);
                }

                // For example, definition ref "/X/Sel" with choice value Alpha gives
                // "/X/Sel/Alpha". Children are registered under this key. A null choice throws
                // here, so the combined ref stays empty.
                definitionRefChoiceContainer = definitionRef + "/" + choice.ToString();
            }
            catch
            {
                // If choice stayed null, no child matches in the loop below.
                EntityImportExportBase.SendMessage(new ExportChoiceMulitValueContainerErrorMessage());
                EntityImportExportBase.Result.Warnings++;
            }
            

            // Only children whose short name equals the choice's text are exported. Choice Alpha
            // selects the child named "Alpha". When the choice is null, no short name matches,
            // since Equals(null) is false.
            if (container.Containers.Length > 0)
            {                
                foreach (IContainerHome item in container.Containers)
                {
                    var shortName = ImportExportBase.GetShortName((ContainerBase)item);

                    if (shortName.Equals(choice?.ToString()) && item is ContainerBase)
                    {
                        if (AutosarVersion.CompareTo("3.0.0") >= 0)
                        {                            
                            // The choice container is claimed in the parent's helper once for each
                            // matching child. A choice with no matching child leaves it unclaimed,
                            // so the parent's cleanup removes it when its definition ref is a
                            // tracked key.
                            if (containerHelper.RequiredSubContainers.TryGetValue(definitionRef, out List<EcuConfigurationContainer> entitySubContainers)
                            || containerHelper.RequiredChoiceContainers.TryGetValue(definitionRef, out entitySubContainers))
                            {
                                entitySubContainers.Add(choiceTypeContainer);
                            }
                        }

                        // A generic wrapper item is treated as a holder. Each of its children is
                        // exported on its own under the combined ref. A non-generic item is
                        // exported itself.
                        if (item.GetType().IsGenericType)
                        {
                            foreach (IContainerHome subItem in item.Containers)
                            {
                                ExportContainerBase(subItem, childContainerHelper, definitionRefChoiceContainer);
                            }
                        }
                        else
                        {
                            ExportContainerBase(item, childContainerHelper, definitionRefChoiceContainer);
                        }
                    }
                }
            }

            // Cleanup runs only when a separate choice helper was created. Below 3.0.0 the helper
            // is the parent's, and the caller removes unclaimed containers at that level.
            if (AutosarVersion.CompareTo("3.0.0") >= 0)
            {
                /* Remove all not used containers (not referenced by the wrapper module). */
                RemoveUnusedContainer(childContainerHelper);                
            }          

            return definitionRefChoiceContainer;
        }

        /// <summary>
        /// Clears both attribute lists on the entity and then re-adds each wrapper attribute, so
        /// entity attributes the wrapper lacks are dropped. Storage is initialized lazily before
        /// the first addition.
        /// </summary>
        private static void ExportCustomAttributes(IUserAttributeProvider userAttributes, BaseElement entity)
        {
            entity.ClearCustomStringAttributes();
            entity.ClearCustomFileAttributes();

            foreach (CmnEcuConfigBaseServices.CustomStringAttribute attribute in userAttributes.CustomStringAttributes)
            {
                // An attribute is skipped without a warning whenever
                // CheckAddNewCustomStringAttribute returns false.
                if (entity.CheckAddNewCustomStringAttribute())
                {
                    if (entity.CustomStringAttributes == null)
                    {
                        entity.InitializeCustomAttributes();
                    }

                    var newAttribute = entity.AddNewCustomStringAttribute();
                    newAttribute.Name = attribute.Name;
                    newAttribute.AttributeValue = attribute.Value;
                }
            }

            foreach (CmnEcuConfigBaseServices.CustomFileAttribute attribute in userAttributes.CustomFileAttributes)
            {
                // File attributes follow the same rules as string attributes: they are added only
                // when the entity allows it, and refused ones are skipped without a warning.
                if (entity.CheckAddNewCustomFileAttribute())
                {
                    if (entity.CustomStringAttributes == null)
                    {
                        entity.InitializeCustomAttributes();
                    }

                    var newAttribute = entity.AddNewCustomFileAttribute();
                    newAttribute.Name = attribute.Name;
                    newAttribute.AttributeValue = attribute.AttributeValue;
                }
            }
        }
        /// <summary>
        /// Splits the wrapper's properties into value parameters and reference parameters. Each
        /// group is reconciled only when it is non-empty, so a wrapper with no properties of one
        /// kind leaves the entity's values of that kind untouched rather than deleting them.
        /// </summary>
        private static void ExportParametersAndReferences(IContainerHome container, EcuConfigurationContainer configurationContainer)
        {
            PropertyDescriptorCollection properties = ((ContainerBase)container).GetProperties();

            // Export parameters of the current container.
            PropertyDescriptorCollection parameters = CmnEcuConfigBaseServices.ImportExportBase.GetParameters(properties);
            if (parameters.Count > 0)
            {
                ExportParameterValues(parameters, (ContainerBase)container, configurationContainer);
            }

            // Export reference values of the current container.
            PropertyDescriptorCollection refParameters = CmnEcuConfigBaseServices.ImportExportBase.GetRefParameters(properties);
            if (refParameters.Count > 0)
            {
                ExportReferenceValues(refParameters, (ContainerBase)container, configurationContainer);
            }
        }
        /// <summary>
        /// Reconciles parameter values in four steps. First it indexes the existing entity values
        /// by Id. Then it updates each value whose SourceGuid is found and takes it out of the
        /// index. Next it creates entity values for the rest, and finally it deletes what is left
        /// in the index. Example: entity values A and B, wrapper items with SourceGuid A and Empty,
        /// gives A updated, a new C created and B deleted.
        /// </summary>
        private static void ExportParameterValues(PropertyDescriptorCollection parameters,
        ContainerBase container, EcuConfigurationContainer ecuConfigurationContainer)
        {
            try
            {
                // Dictionary.Add throws on a duplicate Id. That ends in the outer catch, so the
                // whole container's parameter export is skipped with one warning.
                Dictionary<Guid, ParameterValue> currentParameterValueList = new Dictionary<Guid, ParameterValue>(ecuConfigurationContainer.ParameterValues.Count);
                foreach (ParameterValue entityParameter in ecuConfigurationContainer.ParameterValues)
                {
                    currentParameterValueList.Add(entityParameter.Id, entityParameter);
                }

                Dictionary<ParameterBase, PropertyDescriptor> notMatchedWrapperParameters = new Dictionary<ParameterBase, PropertyDescriptor>();
                
                foreach (PropertyDescriptor parameter in parameters)
                {
                    List<ParameterBase> parameterValues = null;

                    // The value is read from a field named by convention: property Foo reads field
                    // _Foo. A multi-value field yields all its values, and a single ParameterBase
                    // yields a one-item list. Anything else yields an empty list.
                    object objectValue = Reflector.GetField(container, "_" + parameter.Name);
                    IParametersInternal parameterInternal = objectValue as IParametersInternal;

                    if (parameterInternal != null)
                    {
                        parameterValues = parameterInternal.GetParameterValues();
                    }
                    else
                    {
                        parameterValues = new List<ParameterBase>(1);
                        ParameterBase parameterBase = objectValue as ParameterBase;
                        if (parameterBase != null)
                        {
                            parameterValues.Add(parameterBase);
                        }
                    }

                    foreach (ParameterBase item in parameterValues)
                    {
                        // Items with a null value are ignored. Their matching entity value
                        // therefore stays in the index and is deleted below.
                        if (item != null && item.GetParameterValue() != null)
                        {
                            // An empty SourceGuid means the item was never linked to an entity
                            // value. A SourceGuid with no entity value left is treated the same
                            // way, and a new value is created.
                            if (item.SourceGuid == Guid.Empty)
                            {
                                notMatchedWrapperParameters.Add(item, parameter);
                            }
                            else
                            {
                                ParameterValue entityParameter = null;
                                if (currentParameterValueList.TryGetValue(item.SourceGuid, out entityParameter))
                                {
                                    SetEntityParameterValue(entityParameter, item);
                                    currentParameterValueList.Remove(item.SourceGuid);
                                }
                                else
                                {
                                    notMatchedWrapperParameters.Add(item, parameter);
                                }
                            }
                        }
                    }
                }

                // Each creation has its own try, so one failing parameter adds a warning and the
                // others are still created.
                foreach (KeyValuePair<ParameterBase, PropertyDescriptor> item in notMatchedWrapperParameters)
                {
                    DefinitionRefAttribute definitionRef = item.Value.Attributes[typeof(DefinitionRefAttribute)] as DefinitionRefAttribute;

                    try
                    {
                        ParameterValue newEntityParameter = ecuConfigurationContainer.AddNewParameterValue(definitionRef.Text);

                        // Writing the new Id back lets the next export match this wrapper value to
                        // the same entity value.
                        item.Key.SourceGuid = newEntityParameter.Id;
                        SetEntityParameterValue(newEntityParameter, item.Key);

                        // set the embedded type of the new parameter
                        ParameterTypeAttribute parameterType = item.Value.Attributes[typeof(ParameterTypeAttribute)] as ParameterTypeAttribute;
                        // The embedded type is set from the property's ParameterTypeAttribute
                        // after the value is written.
                        EntityImportExportBase.SetEmbeddedType(newEntityParameter, parameterType);
                    }
                    catch (System.Exception exc)
                    {

                        EntityImportExportBase.SendMessage(new SetParameterValueErrorMessage(definitionRef.Text, exc.ToString()));
                        EntityImportExportBase.Result.Warnings++;
                    }
                }

                // Whatever is left in the index was not claimed by any wrapper value with a
                // non-null value.
                foreach (ParameterValue entityParameter in currentParameterValueList.Values)
                {
                    entityParameter.Delete();
                }
            }
            catch (Exception)
            {
                // Reached when indexing or matching fails. Everything after the failure is
                // skipped, including the deletion of stale values.
                EntityImportExportBase.SendMessage(new ExportSubContainerErrorMessage());
                EntityImportExportBase.Result.Warnings++;
            }
        }

        /// <summary>
        /// Sets value and type of the entity parameter.
        /// </summary>
        /// <param name="entityParameter">A prepared entity parameter, which value and type will be set.</param>
        /// <param name="wrapperParameter">A wrapper parameter providing the value information and type.</param>
        private static void SetEntityParameterValue(ParameterValue entityParameter, ParameterBase wrapperParameter)
        {
            // Converts the value to the entity's string form. Booleans become lower case, so true
            // becomes "True" and then "true". Doubles go through ConvertDoubleToString, and
            // everything else uses ToString. A null value leaves the entity value untouched.
            object parameterValue = wrapperParameter.GetParameterValue();
            string stringValue = string.Empty;
            if (parameterValue != null)
            {
                if (parameterValue is System.Boolean)
                {                    
                    stringValue = parameterValue.ToString().ToLower();                    
                }
                else if (parameterValue is System.Double)
                {
                    stringValue = ImportExportBase.ConvertDoubleToString((double)parameterValue);
                }
                else
                {
                    stringValue = parameterValue.ToString();
                }

                // The write happens only when the string changed, so unchanged parameters are not
                // rewritten.
                if (entityParameter.ValueString != stringValue)
                {
                    entityParameter.ValueString = stringValue;
                }
            }

        }
        /// <summary>
        /// Follows the same four steps as ExportParameterValues, with three differences. Items are
        /// not filtered on a null value, so such an item still keeps its entity reference from
        /// deletion. New references get a ReferenceType from the ParameterTypeAttribute. There is
        /// no per-item try, so one failure skips the remaining creations and the deletions, with
        /// one warning.
        /// </summary>
        private static void ExportReferenceValues(PropertyDescriptorCollection parameters,
        ContainerBase container, EcuConfigurationContainer ecuConfigurationContainer)
        {
            try
            {
                Dictionary<Guid, ReferenceValue> currentParameterValueList = new Dictionary<Guid, ReferenceValue>(ecuConfigurationContainer.ReferenceValues.Count);
                foreach (ReferenceValue entityParameter in ecuConfigurationContainer.ReferenceValues)
                {
                    currentParameterValueList.Add(entityParameter.Id, entityParameter);
                }

                Dictionary<ParameterBase, PropertyDescriptor> notMatchedWrapperParameters = new Dictionary<ParameterBase, PropertyDescriptor>();
                Dictionary<Guid, ParameterBase> matchedWrapperParameters = new Dictionary<Guid, ParameterBase>();


                foreach (PropertyDescriptor parameter in parameters)
                {
                    List<ParameterBase> parameterValues = null;

                    object objectValue = Reflector.GetField(container, "_" + parameter.Name);
                    IParametersInternal parameterInternal = objectValue as IParametersInternal;

                    if (parameterInternal != null)
                    {
                        parameterValues = parameterInternal.GetParameterValues();
                    }
                    else
                    {
                        parameterValues = new List<ParameterBase>(1);
                        ParameterBase parameterBase = objectValue as ParameterBase;
                        if (parameterBase != null)
                        {
                            parameterValues.Add(parameterBase);
                        }
                    }

                    foreach (ParameterBase item in parameterValues)
                    {
                        if (item != null)
                        {
                            if (item.SourceGuid == Guid.Empty)
                            {
                                notMatchedWrapperParameters.Add(item, parameter);
                            }
                            else
                            {
                                ReferenceValue entityParameter = null;
                                if (currentParameterValueList.TryGetValue(item.SourceGuid, out entityParameter))
                                {
                                    SetEntityRefParameterValue(entityParameter, item);
                                    currentParameterValueList.Remove(item.SourceGuid);
                                }
                                else
                                {
                                    notMatchedWrapperParameters.Add(item, parameter);
                                }
                            }
                        }
                    }
                }

                foreach (KeyValuePair<ParameterBase, PropertyDescriptor> item in notMatchedWrapperParameters)
                {
                    DefinitionRefAttribute definitionRef = item.Value.Attributes[typeof(DefinitionRefAttribute)] as DefinitionRefAttribute;

                    ParameterTypeAttribute parameterType = item.Value.Attributes[typeof(ParameterTypeAttribute)] as ParameterTypeAttribute;
                    ReferenceTypeEnum refType = ReferenceTypeEnum.DefinitionRef;
                    // Maps each parameter type one to one onto the matching reference type. Any
                    // other type throws, and that ends in the outer catch.
                    switch (parameterType.ParameterType)
                    {
                        case EnumParameterType.DefinitionRef:
                            refType = ReferenceTypeEnum.DefinitionRef;
                            break;
                        case EnumParameterType.InstanceRef:
                            refType = ReferenceTypeEnum.InstanceRef;
                            break;
                        case EnumParameterType.SymbolicNameRef:
                            refType = ReferenceTypeEnum.SymbolicNameRef;
                            break;
                        case EnumParameterType.ChoiceReferenceRef:
                            refType = ReferenceTypeEnum.ChoiceReferenceRef;
                            break;
                        case EnumParameterType.ParameterRef:
                            refType = ReferenceTypeEnum.ParameterRef;
                            break;
                        default:
                            throw new Exception("Internal error: unknown reference type.");
                    }


                    // The reference is created and typed before its value is set. Its Id is
                    // written back to SourceGuid so the next export matches it.
                    ReferenceValue newEntityParameter = ecuConfigurationContainer.AddNewReferenceValue(definitionRef.Text);
                    newEntityParameter.ReferenceType = refType;

                    item.Key.SourceGuid = newEntityParameter.Id;
                    SetEntityRefParameterValue(newEntityParameter, item.Key);
                }

                // Entity references that no wrapper item claimed by SourceGuid are deleted.
                foreach (ReferenceValue entityParameter in currentParameterValueList.Values)
                {
                    entityParameter.Delete();
                }
            }
            catch (System.Exception)
            {
                EntityImportExportBase.SendMessage(new SetReferenceValueErrorMessage(container.Name));
                EntityImportExportBase.Result.Warnings++;
            }
        }

        /// <summary>
        /// Sets value and type of the entity parameter.
        /// </summary>
        /// <param name="entityParameter">A prepared entity parameter, which value and type will be set.</param>
        /// <param name="wrapperParameter">A wrapper parameter providing the value information and type.</param>
        private static void SetEntityRefParameterValue(ReferenceValue entityParameter, ParameterBase wrapperParameter)
        {
            try
            {
                // The value's string form is the target path. A null value changes nothing.
                object parameterValue = wrapperParameter.GetParameterValue();
                if (parameterValue != null)
                {
                    string stringValue = parameterValue.ToString();
                    // An empty path clears the existing target only when a path was set before, so
                    // an already-empty reference is left alone.
                    if (string.IsNullOrEmpty(stringValue))
                    {
                        // If the reference string is not set (empty) and the reference of the entity parameter is previously
                        // set, then the entity reference has to be set to null.
                        if (!string.IsNullOrEmpty(entityParameter.ValueReference.TargetPath))
                        {
                            entityParameter.ValueReference.TargetPath = null;
                            entityParameter.ValueReference.TargetObject = null;
                        }
                    }
                    else
                    {
                        // Set reference in the entity parameter.
                        if (entityParameter.ValueReference.TargetPath != stringValue)
                        {
                            entityParameter.ValueReference.TargetPath = stringValue;
                            entityParameter.ValueReference.TargetObject = null;
                        }

                        // Add references, which cannot be resolved in this step, to the collection, 
                        // where they are resolved later.
                        if (entityParameter.ValueReference.TargetObject == null)
                        {
                            _referencesToBeResolved.Add(entityParameter, entityParameter.ValueReference.TargetPath);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // The warning names the wrapper property whose reference failed.
                EntityImportExportBase.SendMessage(new SetReferenceValueErrorMessage(
                    wrapperParameter.PropertyName));
                EntityImportExportBase.Result.Warnings++;
            }
        }



        /// <summary>
        /// Find a value reference.
        /// </summary>
        /// <param name="referenceList">Search in this list.</param>
        /// <param name="targetPath">Search this target path.</param>
        /// <returns>Returns the list entry with the given target path.</returns>
        private static ReferenceValue FindReferenceValue(IEnumerable<ReferenceValue> referenceList, 
            string targetPath)
        {
            // Linear scan that returns the first reference whose target path matches exactly.
            // Returns null when none matches.
            foreach (ReferenceValue referenceValue in referenceList)
            {
                if (referenceValue.ValueReference.TargetPath == targetPath)
                {
                    return referenceValue;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up by SourceGuid when one is set and renames the match to the wrapper's name.
        /// Without a SourceGuid it looks up by name. If a SourceGuid is set but no Id matches, it
        /// does not fall back to the name and creates a new container instead. A new container gets
        /// the wrapper's definition reference and name.
        /// </summary>
        private static EcuConfigurationContainer GetOrCreateContainer(EntityContainer containerHelper, ContainerBase container)
        {
            EcuConfigurationContainer entityContainer;
            if (container.SourceGuid != Guid.Empty)
            {
                entityContainer = containerHelper.SubContainers.FirstOrDefault(p => p.Id == container.SourceGuid);
                if (entityContainer != null)
                {
                    // Set the name to the container item name. 
                    // The name can be different in case of a choice container wrapper pattern (for each AR version).
                    entityContainer.TrySetName(container.GetName());
                }
            }
            else
            {
                // The name match ignores the definition reference, so the first sub-container with
                // that name is reused whatever its type.
                entityContainer = containerHelper.SubContainers.FirstOrDefault(p => p.Name == container.GetName());
            }

            if (entityContainer == null)
            {
                entityContainer = containerHelper.AddNewContainer(container.DefinitionReference);
                entityContainer.TrySetName(container.GetName());
            }

            return entityContainer;
        }

        /// <summary>
        /// An entity sub-container is removed only when its definition ref is a tracked key and it
        /// is missing from that key's claimed list. Sub-container keys are checked before choice
        /// keys. Containers with untracked refs, such as ones filtered out by FullImport, are kept.
        /// Example: key "/D/X" with claimed [c1] and sub-containers c1(X), c2(X), c3(Y): only c2 is
        /// removed.
        /// </summary>
        private static void RemoveUnusedContainer(EntityContainer containerHelper)
        {
            // It is necessary to iterate through the parents container list backwards (setting i value) because
            // removing a container modifies the containers list.
            for (int i = containerHelper.SubContainers.Count - 1; i >= 0; i--)
            {
                // Try if there is at least one wrapper container to which this entity container belongs to.
                // If not, remove the entity container.                
                if (containerHelper.RequiredSubContainers.TryGetValue(containerHelper.SubContainers[i].DefinitionReference, out List<EcuConfigurationContainer> subcontainers))
                {
                    if (!subcontainers.Contains(containerHelper.SubContainers[i]))
                    {
                        containerHelper.SubContainers.RemoveAt(i);
                    }
                }
                else if (containerHelper.RequiredChoiceContainers.TryGetValue(containerHelper.SubContainers[i].DefinitionReference, out subcontainers))
                {

                    if (!subcontainers.Contains(containerHelper.SubContainers[i]))
                    {
                        containerHelper.SubContainers.RemoveAt(i);
                    }
                }
            }

        }

        /// <summary>
        /// Matches both ModuleConfiguration.AddNewContainer and
        /// EcuConfigurationContainer.AddNewSubContainer, so one helper can add containers at either
        /// level.
        /// </summary>
        private delegate EcuConfigurationContainer AddNewContainerDelegate(string definitionRef);

        private delegate bool RemoveContainerDelegate(EcuConfigurationContainer container);

        /// <summary>
        /// Gives one view of the parent entity, whether a module configuration or a container: its
        /// add and remove methods, its sub-container list and the two claim dictionaries. All
        /// fields are references, so copies of this struct that are passed by value share the same
        /// dictionaries and see each other's claims.
        /// </summary>
        private struct EntityContainer
        {
            /// <summary>
            /// The reference to the AddNewContainer method.
            /// </summary>
            AddNewContainerDelegate addNewContainer;

            /// <summary>
            /// The reference to the RemoveContainer method.
            /// </summary>
            RemoveContainerDelegate removeContainer;

            /// <summary>
            /// The list of sub containers.
            /// </summary>
            IList<EcuConfigurationContainer> subContainers;

            /// <summary>
            /// A dictionary intended to keep track of which containers (as found in the wrapper module) 
            /// are being added to the entity structure.
            /// The key of the dictionary is the container's definition ref.
            /// </summary>
            Dictionary<string, List<EcuConfigurationContainer>> requiredSubContainers;

            /// <summary>
            /// A dictionary intended to keep track of which containers (as found in the wrapper module) 
            /// are being added to the entity structure for choice containers.
            /// The key of the dictionary is the container's definition ref.
            /// </summary>
            Dictionary<string, List<EcuConfigurationContainer>> requiredChoiceContainers;

            /// <summary>
            /// Keys come from the wrapper's container and choice-container properties, each with an
            /// empty claim list. Dictionary.Add throws if two properties carry the same definition
            /// ref. A parent of any type other than the two handled here throws ArgumentException.
            /// </summary>
            public EntityContainer(Namespace container, IContainerHome wrapperContainer)
            {
                // Fill the list of container which are to be exported from the DefRefs found in the wrapper module
                // structure.
                requiredSubContainers = new Dictionary<string, List<EcuConfigurationContainer>>();
                foreach (string defRef in GetSupportedDefRefs(wrapperContainer, EnumPropertyType.Container))
                {
                    requiredSubContainers.Add(defRef, new List<EcuConfigurationContainer>());
                }

                requiredChoiceContainers = new Dictionary<string, List<EcuConfigurationContainer>>();
                foreach (string defRef in GetSupportedDefRefs(wrapperContainer, EnumPropertyType.ChoiceContainer))
                {
                    requiredChoiceContainers.Add(defRef, new List<EcuConfigurationContainer>());
                }


                // The delegates are bound to this particular entity, so AddNewContainer creates
                // children directly under it.
                if (container is ModuleConfiguration)
                {
                    this.addNewContainer = ((ModuleConfiguration)container).AddNewContainer;
                    this.removeContainer = ((ModuleConfiguration)container).RemoveContainer;

                    this.subContainers = ((ModuleConfiguration)container).Container;
                }
                else
                {
                    if (container is EcuConfigurationContainer)
                    {
                        this.addNewContainer = ((EcuConfigurationContainer)container).AddNewSubContainer;
                        this.removeContainer = ((EcuConfigurationContainer)container).RemoveSubContainer;

                        this.subContainers = ((EcuConfigurationContainer)container).SubContainers;
                    }
                    else
                    {
                        throw new ArgumentException("Unhandled container type.", "container");
                    }
                }
            }

            /// <summary>
            /// Gets the reference to the AddNewContainer method.
            /// </summary>
            public AddNewContainerDelegate AddNewContainer
            {
                get { return this.addNewContainer; }
            }

            /// <summary>
            /// Gets the reference to the RemoveContainer method.
            /// </summary>
            public RemoveContainerDelegate RemoveContainer
            {
                get { return this.removeContainer; }
            }

            /// <summary>
            /// Gets the list of sub containers.
            /// </summary>
            public IList<EcuConfigurationContainer> SubContainers
            {
                get { return this.subContainers; }
            }

            /// <summary>
            /// A dictionary intended to keep track of which containers (as found in the wrapper module) 
            /// are being added to the entity structure.
            /// The key of the dictionary is the container's definition ref.
            /// </summary>
            public Dictionary<string, List<EcuConfigurationContainer>> RequiredSubContainers
            {
                get { return this.requiredSubContainers; }
            }

            /// <summary>
            /// A dictionary intended to keep track of which containers (as found in the wrapper module) 
            /// are being added to the entity structure for choice containers.
            /// The key of the dictionary is the container's definition ref.
            /// </summary>
            public Dictionary<string, List<EcuConfigurationContainer>> RequiredChoiceContainers
            {
                get { return requiredChoiceContainers; }
            }

            /// <summary>
            /// Gets a collection of all DefRefs of a specific property type of a specific container.
            /// </summary>
            /// <param name="parent">A wrapper container from which a collection of support DefRefs is 
            /// to be returned</param>
            /// <param name="propertyType">Type of properties whose DefRef is to be returned.</param>
            /// <returns>A collection of all DefRefs of a specific property type.</returns>
            private static IEnumerable<string> GetSupportedDefRefs(IContainerHome parent, EnumPropertyType propertyType)
            {
                // Collects the DefinitionRef texts of the public properties on the wrapper's
                // runtime type whose PropertyTypeAttribute equals propertyType. A property with
                // several DefinitionRef attributes contributes all of them. Only a Module can turn
                // FullImport off. Then only properties named like a property of
                // ImplementedInterface, or like one of its DoImport texts, count. For example, an
                // interface property Foo admits only wrapper property Foo.
                List<string> nameList = new List<string>();
                List<string> doImportFlags = new List<string>();

                bool fullImport = true;
                if (parent is Module)
                {
                    fullImport = ((Module)parent).FullImport;

                    foreach (System.Reflection.PropertyInfo item in ((Module)parent).ImplementedInterface.GetProperties())
                    {
                        doImportFlags.Add(item.Name);
                    }

                    foreach (object elementImplementedInterface in ((Module)parent).ImplementedInterface.GetCustomAttributes(typeof(DoImportAttribute), false))
                    {
                        doImportFlags.Add(((DoImportAttribute)elementImplementedInterface).Text);
                    }
                }

                // Properties without a PropertyTypeAttribute, or with a different property type,
                // contribute nothing.
                foreach (System.Reflection.PropertyInfo item in parent.GetType().GetProperties())
                {
                    if (fullImport || doImportFlags.Contains(item.Name))
                    {
                        PropertyTypeAttribute propertyTypeAttribute =
                        (PropertyTypeAttribute)System.Attribute.GetCustomAttribute(item,
                        typeof(PropertyTypeAttribute));

                        if (propertyTypeAttribute != null && propertyTypeAttribute.PropertyType == propertyType)
                        {
                            DefinitionRefAttribute[] definitionRefAttributes =
                            (DefinitionRefAttribute[])System.Attribute.GetCustomAttributes(item,
                            typeof(DefinitionRefAttribute));

                            foreach (DefinitionRefAttribute definitionRefAttribute in definitionRefAttributes)
                            {
                                nameList.Add(definitionRefAttribute.Text);
                            }
                        }
                    }
                }

                return nameList;
            }
        }
    }
}

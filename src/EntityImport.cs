/*
 * Copies a SystemDesk module configuration entity into an ECU Configuration module object,
 * starting with the module metadata and custom attributes and then walking each container tree
 * with its parameter and reference values. Target containers and values are located through a
 * dictionary from lower-cased definition references to properties.
 * ImportExportBase.GetDefinitionRefProperties rebuilds that dictionary for each target object, and
 * Reflector then reads, creates and sets members by name. Choice containers take a separate path
 * that first sets the choice enum on the target and then fills the selected branch. Problems with
 * single values are reported through EntityImportExportBase.SendMessage, and some also raise the
 * warning count in the shared EntityImportExportBase.Result. Import initialises that result before
 * any helper runs and copies it onto the module only after all containers are done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.ImportExport;
using torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport.Messages;
using StringAttribute = torneTec.SystemDesk.Entities.EntityFoundation.CustomAttributes.StringAttribute;
using EntityFileAttribute = torneTec.SystemDesk.Entities.EntityFoundation.CustomAttributes.CustomFileAttribute;
using Module = torneTec.CmnEcuConfigBaseServices.Module;


namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport
{
    /// <summary>
    /// Import entities from SystemDesk into ECU Configuration World
    /// </summary>
    public class EntityImport
    {
        #region Public methods

        /// <summary>
        /// Import the module configuration to the ECU Configuration World
        /// </summary>
        /// <param name="moduleConfiguration">module configuration entity</param>
        /// <param name="module">module of ECU Configuration to import to</param>
        /// <returns>import result</returns>
        [Obsolete("You may use the method with 'fullImport' flag to speed up the import.")]
        public static EnumImportExportResult Import(ModuleConfiguration moduleConfiguration, IModule module)
        {
            // Forwards with fullImport set to true, so this overload behaves exactly like the
            // three-argument call with a full import.
            return Import(moduleConfiguration, module, true);
        }

        /// <summary>
        /// Import the module configuration to the ECU Configuration World
        /// </summary>
        /// <param name="moduleConfiguration">module configuration entity</param>
        /// <param name="module">module of ECU Configuration to import to</param>
        /// <param name="fullImport">if true the import will be carried out in complete instead of plain</param>
        /// <returns>import result</returns>
        public static EnumImportExportResult Import(ModuleConfiguration moduleConfiguration, IModule module, bool fullImport)
        {
            // Null input returns Cancel before the module is touched, so
            // BeginModuleChangedOperation is never entered on this path.
            if (moduleConfiguration == null || module == null)
            {
                return EnumImportExportResult.Cancel;
            }

            // Everything below uses members of the concrete Module class, so the passed IModule is
            // expected to be a Module.
            Module baseModule = module as Module;
            // Opens the change bracket that EndModuleChangedOperation closes after the result has
            // been stored.
            baseModule.BeginModuleChangedOperation();

            // Prepares the shared result that the private helpers add messages and warnings to;
            // Import reads it back after all containers are imported.
            EntityImportExportBase.InitResult();
            // Read before any changes are made; it only decides which branch of the name
            // assignment below runs.
            string oldName = moduleConfiguration.Name;

            baseModule.SourceGuid = moduleConfiguration.Id;
            baseModule.AutosarUuid = moduleConfiguration.AutosarUUID;
            baseModule.ARPath = moduleConfiguration.ARPath;
            baseModule.QualifiedName = moduleConfiguration.QualifiedName.FullPath;
            baseModule.Author = moduleConfiguration.Author;
            module.DefinitionReference = moduleConfiguration.DefinitionReference;

            // A null or empty source name is written as an empty string, so SetName is never
            // called with null.
            if (!string.IsNullOrEmpty(oldName))
            {
                baseModule.SetName(moduleConfiguration.Name);
            }
            else
            {
                baseModule.SetName("");
            }

            // As with the name, a null or empty description is stored as an empty string.
            // Containers handle this differently: there, empty values are not copied at all.
            if (!String.IsNullOrEmpty(moduleConfiguration.Description))
            {
                baseModule.Description = moduleConfiguration.Description;
            }
            else
            {
                baseModule.Description = "";
            }

            // Stores the qualified path of the module description, or null when the configuration
            // has none.
            baseModule.ImplementationRef =
                moduleConfiguration.ModuleDescription != null
                    ? moduleConfiguration.ModuleDescription.QualifiedName.FullPath
                    : null;

            // import custom attributes
            ImportCustomAttributes(moduleConfiguration, baseModule);

            // import module container and sub-containers, as well as parameters and reference values
            ImportModuleContainers(moduleConfiguration, module, fullImport);

            // Copied only after every container and value has been imported, so it includes all
            // the warnings the helpers counted.
            baseModule.ImportExportResult = EntityImportExportBase.Result;

            baseModule.EndModuleChangedOperation();

            // Returns the outcome stored in the module's result rather than the shared static
            // object.
            return baseModule.ImportExportResult.Result;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Sets the module's FullImport flag, then imports each top-level source container. The
        /// definition-reference map is rebuilt from the module for every container because
        /// ImportContainerAndSubcontainer takes it by ref and replaces it with a child container's
        /// map. Reusing it would look up the next top-level container in the wrong object.
        /// </summary>
        private static void ImportModuleContainers(ModuleConfiguration moduleConfiguration, IModule module, bool fullImport)
        {
            if (moduleConfiguration == null || moduleConfiguration.Container == null)
            {
                return;
            }

            // Stored on the module before any container is created.
            module.FullImport = fullImport;
            foreach (EcuConfigurationContainer container in moduleConfiguration.Container)
            {
                Dictionary<string, PropertyInfo> defRefs = ImportExportBase.GetDefinitionRefProperties(module, fullImport);
                // The ModuleManager taken from the module is handed down so that
                // instance-reference targets can be registered with it during reference import.
                ImportContainerAndSubcontainer(((Module) module).GetModuleManager(), container, module, ref defRefs);
            }
        }

        /// <summary>
        /// Finds the target property for a source container by its lower-cased definition
        /// reference. If that key is absent, it tries the same key followed by "/" and the
        /// lower-cased container name. For example, reference "/M/Can" with name "Ch0" tries
        /// "/m/can" and then "/m/can/ch0". If neither key matches, or the property is null, the
        /// source container and its whole subtree are skipped without a message.
        /// </summary>
        private static void ImportContainerAndSubcontainer(
            ModuleManager moduleManager, EcuConfigurationContainer parent, object module, ref Dictionary<string, PropertyInfo> defRefs)
        {
            // Keys are lower-cased so lookups ignore case; oriDefinitionRef keeps the original
            // casing for the choice path, which needs it for the enum member name.
            string defRefKey = parent.DefinitionReference.ToLower();
            string oriDefinitionRef = parent.DefinitionReference;
            string containerName = parent.Name;
            object container = null;
            if (!defRefs.ContainsKey(defRefKey))
            {
                string otherKey = defRefKey + "/" + containerName.ToLower();
                if (defRefs.ContainsKey(otherKey))
                {
                    container = Reflector.GetProperty(module, defRefs[otherKey].Name);
                }
            }
            else
            {
                container = Reflector.GetProperty(module, defRefs[defRefKey].Name);
            }

            if (container != null)
            {
                // Always empty on this path, so ImportReferenceValues below never takes its
                // choice-container branch for ordinary containers.
                string choiceContainer = string.Empty;
                // Matches both a single choice container and a generic collection whose element
                // type is a choice container.
                if (((ContainerBase)container).ContainerType == EnumContainerType.ChoiceContainer ||
                    (container.GetType().IsGenericType &&
                     ((ContainerBase) container).GenericContainerType == EnumContainerType.ChoiceContainer))
                {
                    // ImportChoiceContainer handles the choice container completely, including its
                    // values and subcontainers, so nothing more happens here.
                    ImportChoiceContainer(moduleManager, parent, container, oriDefinitionRef, ref defRefs);
                    return;
                }

                // A generic type means the property holds a collection; AddNew with the source
                // name creates the element that receives the data, and container then refers to
                // that element.
                if (container.GetType().IsGenericType)
                {
                    container = Reflector.CallMethod(container, "AddNew", new object[] {containerName});
                }

                // Replaces the map with the new target's own map; because the parameter is ref,
                // the caller's variable changes as well.
                defRefs = ImportExportBase.GetDefinitionRefProperties(container);

                ((ContainerBase)container).SourceGuid = parent.Id;                
                ((ContainerBase)container).AutosarUuid = parent.AutosarUUID;
                ((ContainerBase)container).SetName(containerName);

                // An empty description or author is not copied, so the target keeps whatever value
                // it already had.
                if (!string.IsNullOrEmpty(parent.Description))
                {
                    ((ContainerBase)container).Description = parent.Description;
                }

                if (!string.IsNullOrEmpty(parent.Author))
                {
                    ((ContainerBase)container).Author = parent.Author;
                }

                // import custom attributes
                ImportCustomAttributes(parent, (ContainerBase) container);

                // import parameter values and reference values
                ImportParameterValues(parent.ParameterValues, container);
                // The refreshed map of this container is passed by ref and may be replaced again
                // inside.
                ImportReferenceValues(moduleManager, parent.ReferenceValues, container, ref defRefs, choiceContainer);

                // import sub-container
                if (parent.SubContainers != null)
                {
                    // Each subcontainer gets a fresh map of this container, because the recursive
                    // call replaces defRefs with its own child's map.
                    foreach (EcuConfigurationContainer subContainer in parent.SubContainers)
                    {
                        defRefs = ImportExportBase.GetDefinitionRefProperties(container);
                        ImportContainerAndSubcontainer(moduleManager, subContainer, container, ref defRefs);
                    }
                }
            }
        }

        /// <summary>
        /// Imports a choice container. A collection first gets a new element named after the
        /// property matched by oriDefinitionRef. If the source reference is exactly one path
        /// segment deeper than its owner's, the source is the choice wrapper itself: its metadata
        /// is copied and its first subcontainer becomes the chosen branch.
        /// ImportEnumChoiceContainer then selects the branch in the choice enum and returns the
        /// branch property name, and that branch is filled like an ordinary container.
        /// </summary>
        private static void ImportChoiceContainer(
            ModuleManager moduleManager, EcuConfigurationContainer parent, object container, string oriDefinitionRef, ref Dictionary<string, PropertyInfo> defRefs)
        {
            string defRefKey = oriDefinitionRef.ToLower();
            #region open the choice list
            if (container.GetType().IsGenericType)
            {
                container = Reflector.CallMethod(container, "AddNew", new object[] {defRefs[defRefKey].Name});
            }
            // For example, "/M/A/Sel" splits into four parts ("", "M", "A", "Sel") and an owner
            // reference "/M/A" into three; a difference of 1 means the source is a direct child of
            // its owner.
            int length = parent.DefinitionReference.Split(new char[] {'/'}).Length;
            if (length - ((IDefinitionReference)parent.Owner).DefinitionReference.Split(new char[] { '/' }).Length == 1)
            {
                // A wrapper with no subcontainers has no selected branch, so it returns before any
                // metadata is copied.
                if (parent.SubContainers.Count == 0)
                {
                    // not loop case
                    return;
                }

                if (container != null)
                {
                    ((ContainerBase) container).SourceGuid = parent.Id;
                    ((ContainerBase)container).AutosarUuid = parent.AutosarUUID;
                    if (!String.IsNullOrEmpty(parent.Description))
                    {
                        ((ContainerBase) container).Description = parent.Description;
                    }
                    if (!String.IsNullOrEmpty(parent.Author))
                    {
                        ((ContainerBase)container).Author = parent.Author;
                    }
                    ImportCustomAttributes(parent, (ContainerBase) container);
                }

                // loop case
                parent = parent.SubContainers[0];
                // The key is recomputed from the chosen branch's reference so that
                // ImportEnumChoiceContainer receives the branch path. The map is still that of the
                // object holding the choice property.
                oriDefinitionRef = parent.DefinitionReference;
                defRefKey = oriDefinitionRef.ToLower();                
            }

            // Looks up the key in the map unchanged from the caller, which holds the property of
            // the choice container.
            string choiceContainer = ImportEnumChoiceContainer(container, oriDefinitionRef, defRefs[defRefKey]);
            #endregion

            // A null result means no property info was given or the enum could not be built, and
            // the branch is then not imported.
            if (choiceContainer != null)
            {
                #region set properties of the choice container
                // The returned name is used as the name of the branch property on the choice
                // container.
                container = Reflector.GetProperty(container, choiceContainer);
                if (container != null)
                {
                    if (container.GetType().IsGenericType)
                    {
                        // A branch held in a collection gets a new element whose name is taken
                        // from GetName of the collection object itself.
                        container = Reflector.CallMethod(container, "AddNew",
                                                         new object[]
                                                             {
                                                                 ((ContainerBase) container).GetName()
                                                             });
                    }
                    if (container != null)
                    {
                        ((ContainerBase) container).SourceGuid = parent.Id;
                        ((ContainerBase)container).AutosarUuid = parent.AutosarUUID;

                        if (!string.IsNullOrEmpty(parent.Description))
                        {
                            ((ContainerBase)container).Description = parent.Description;
                        }

                        if (!string.IsNullOrEmpty(parent.Author))
                        {
                            ((ContainerBase)container).Author = parent.Author;
                        }

                        // import custom attributes
                        ImportCustomAttributes(parent, (ContainerBase) container);
                    }

                    // import parameter values and reference values
                    ImportParameterValues(parent.ParameterValues, container);
                    // Passing the non-empty branch name lets reference values that are absent from
                    // the map fall back to the choice-container route.
                    ImportReferenceValues(moduleManager, parent.ReferenceValues, container, ref defRefs, choiceContainer);

                    // import sub-container
                    if (parent.SubContainers != null)
                    {
                        // As in ImportContainerAndSubcontainer, every subcontainer gets a freshly
                        // built map of the branch object.
                        foreach (EcuConfigurationContainer subContainer in parent.SubContainers)
                        {
                            defRefs = ImportExportBase.GetDefinitionRefProperties(container);
                            ImportContainerAndSubcontainer(moduleManager, subContainer, container, ref defRefs);
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Copies each custom string and file attribute as a new attribute owned by the module. A
        /// null value becomes an empty string, and existing attributes are kept; new ones are
        /// appended.
        /// </summary>
        private static void ImportCustomAttributes(ModuleConfiguration entity, Module module)
        {
            if (entity.CustomStringAttributes != null)
            {
                foreach (StringAttribute attribute in entity.CustomStringAttributes)
                {
                    string attributeValue = attribute.AttributeValue ?? string.Empty;
                    module.CustomStringAttributes.Add(new CustomStringAttribute(module, attribute.Name, attributeValue));
                }
            }

            if (entity.CustomFileAttributes != null)
            {
                foreach (EntityFileAttribute attribute in entity.CustomFileAttributes)
                {
                    string attrValue = attribute.AttributeValue ?? string.Empty;
                    module.CustomFileAttributes.Add(new CustomFileAttribute(module, attribute.Name, attrValue));
                }
            }
        }

        /// <summary>
        /// Same copying as the module overload, but the new attributes are owned by the target
        /// container.
        /// </summary>
        private static void ImportCustomAttributes(EcuConfigurationContainer entity, ContainerBase container)
        {
            if (entity.CustomStringAttributes != null)
            {
                foreach (StringAttribute attribute in entity.CustomStringAttributes)
                {
                    string attributeValue = attribute.AttributeValue ?? string.Empty;
                    container.CustomStringAttributes.Add(new CustomStringAttribute(container, attribute.Name, attributeValue));
                }
            }

            if (entity.CustomFileAttributes != null)
            {
                foreach (EntityFileAttribute attribute in entity.CustomFileAttributes)
                {
                    string attrValue = attribute.AttributeValue ?? string.Empty;
                    container.CustomFileAttributes.Add(new CustomFileAttribute(container, attribute.Name, attrValue));
                }
            }
        }

        /// <summary>
        /// Builds the target's definition-reference map once, then handles each source value by its
        /// lower-cased reference. An unknown reference sends DefinitionRefNotFoundWarningMessage
        /// without raising the warning count, and an empty ValueString is skipped silently. Any
        /// exception while converting or setting a value is caught for that value alone, reported,
        /// counted as a warning, and the loop moves on.
        /// </summary>
        private static void ImportParameterValues(
            IEntityList<ParameterValue> parameterValues, object moduleContainer)
        {
            if (parameterValues == null)
            {
                return;
            }

            Dictionary<string, PropertyInfo> defRefs = ImportExportBase.GetDefinitionRefProperties(moduleContainer);

            foreach (ParameterValue parameterValue in parameterValues)
            {
                string definitionRefKey = parameterValue.DefinitionReference.ToString().ToLower();

                if (defRefs.ContainsKey(definitionRefKey))
                {
                    PropertyInfo propertyInfo = defRefs[definitionRefKey];
                    if (!String.IsNullOrEmpty(parameterValue.ValueString))
                    {
                        string valueString = parameterValue.ValueString; 
                        try
                        {
                            // Values are recorded in a backing field named "_" plus the property
                            // name; if that field is not an IParameterInfo, the result is null and
                            // SetParameterSourceGuid leaves the id unset.
                            var memberVariable = Reflector.GetField(moduleContainer, "_" + propertyInfo.Name) as IParameterInfo;
                            // Properties implementing IList receive values through
                            // AddListParameter. isNullable is only true for a non-list
                            // Nullable<T>, which the enum case uses to find the enum type.
                            bool isList = propertyInfo.PropertyType.GetInterface("IList") != null;
                            bool isNullable = !isList && propertyInfo.PropertyType.IsGenericType &&
                                              propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>);

                            // There is no default case, so a type not listed below is skipped
                            // without a message.
                            switch (parameterValue.EmbeddedType)
                            {
                                case ParameterType.BOOLEAN:
                                    if (isList)
                                    {
                                        ImportExportBase.AddListParameter(
                                            moduleContainer, propertyInfo,
                                            valueString,
                                            parameterValue.Id);
                                    }
                                    else
                                    {
                                        // bool.Parse accepts "true" or "false" in any letter case;
                                        // text such as "1" throws FormatException, which the catch
                                        // below turns into a warning.
                                        Reflector.SetProperty(moduleContainer, propertyInfo.Name, bool.Parse(valueString));
                                        SetParameterSourceGuid(memberVariable, parameterValue.Id);
                                    }
                                    break;
                                case ParameterType.NUMERICAL:
                                    if (isList)
                                    {
                                        ImportExportBase.AddListParameter(
                                            moduleContainer, propertyInfo,
                                            valueString,
                                            parameterValue.Id);
                                    }
                                    else
                                    {
                                        Reflector.SetProperty(moduleContainer, propertyInfo.Name,
                                                              ImportExportBase.ConvertToDouble(valueString));
                                        SetParameterSourceGuid(memberVariable, parameterValue.Id);
                                    }
                                    break;
                                case ParameterType.INTEGER:
                                    // Stays true for list properties, so only a failed scalar
                                    // integer set produces the message below. The source id is
                                    // recorded even when that set fails.
                                    bool success = true;
                                    if (isList)
                                    {
                                        ImportExportBase.AddListParameter(
                                            moduleContainer, propertyInfo,
                                            valueString,
                                            parameterValue.Id);
                                    }
                                    else
                                    {
                                        success = ImportExportBase.SetIntegerParameter(
                                            moduleContainer, propertyInfo.Name, valueString);

                                        SetParameterSourceGuid(memberVariable, parameterValue.Id);
                                    }
                                    if (!success)
                                    {
                                        EntityImportExportBase.SendMessage(new SetParameterValueErrorMessage(parameterValue.DefinitionReference.ToString(), "Can't set integer parameter"));
                                        EntityImportExportBase.Result.Warnings++;
                                    }
                                    break;
                                case ParameterType.FLOAT:
                                // FLOAT, HEXBIN and XML values are all stored as the raw source
                                // string without conversion.
                                case ParameterType.HEXBIN:
                                case ParameterType.XML:
                                    if (isList)
                                    {
                                        ImportExportBase.AddListParameter(
                                            moduleContainer, propertyInfo,
                                            valueString,
                                            parameterValue.Id);
                                    }
                                    else
                                    {
                                        Reflector.SetProperty(moduleContainer, propertyInfo.Name, valueString);
                                        SetParameterSourceGuid(memberVariable, parameterValue.Id);
                                    }
                                    break;
                                case ParameterType.ENUMERATED:
                                    if (isList)
                                    {
                                        ImportExportBase.AddListParameter(
                                            moduleContainer, propertyInfo,
                                            valueString,
                                            parameterValue.Id);
                                    }
                                    else
                                    {
                                        // Builds a default instance of the property's enum type,
                                        // then looks up the public field whose name equals the
                                        // value string exactly. An unknown name leaves the
                                        // property unchanged and sends no message.
                                        Enum propValue = null;
                                        if (isNullable)
                                        {
                                            if (propertyInfo.PropertyType.GetGenericTypeDefinition() ==
                                                typeof (Nullable<>))
                                            {
                                                // For a Nullable enum, NullableConverter yields the
                                                // underlying enum type that is instantiated.
                                                var nullableType = new NullableConverter(propertyInfo.PropertyType);
                                                propValue = (Enum) Activator.CreateInstance(nullableType.UnderlyingType);
                                            }
                                        }
                                        else
                                        {
                                            // For a plain enum, the type comes from the property's
                                            // current value, so that value must not be null.
                                            var propValueObj = Reflector.GetProperty(moduleContainer, propertyInfo.Name);
                                            propValue = (Enum) Activator.CreateInstance(propValueObj.GetType());
                                        }
                                        if (propValue != null)
                                        {
                                            FieldInfo fieldInf = propValue.GetType().GetField(valueString);
                                            if (fieldInf != null)
                                            {
                                                // Unboxing to int works only when the enum's
                                                // underlying type is int; otherwise the cast throws
                                                // and is reported as a warning. For example, a
                                                // member named ON with value 1 yields ON through
                                                // Enum.ToObject.
                                                int iEnumValue = (int) fieldInf.GetValue(propValue);
                                                object retValue = Enum.ToObject(propValue.GetType(), iEnumValue);
                                                Reflector.SetProperty(moduleContainer, propertyInfo.Name, retValue);
                                                SetParameterSourceGuid(memberVariable, parameterValue.Id);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            EntityImportExportBase.SendMessage(new SetParameterValueErrorMessage(parameterValue.DefinitionReference.ToString(), e.ToString()));
                            EntityImportExportBase.Result.Warnings++;
                        }

                    }
                }
                else
                {
                    EntityImportExportBase.SendMessage(new DefinitionRefNotFoundWarningMessage(parameterValue.DefinitionReference.ToString()));
                }
            }
        }

        /// <summary>
        /// Works out a value string for each reference value and writes it through one of three
        /// routes: a direct match in defRefs, the choice-container fallback when choiceContainer is
        /// set, or else a not-found message. Failures in either write route are caught per value,
        /// reported and counted as warnings.
        /// </summary>
        private static void ImportReferenceValues(
           ModuleManager moduleManager, IEntityList<ReferenceValue> referenceValues, object container, ref Dictionary<string, PropertyInfo> defRefs, string choiceContainer)
        {
            if (referenceValues == null)
            {
                return;
            }

            // Used only to name the container in error messages.
            string rootName = ((ContainerBase) container).GetName();

            foreach (ReferenceValue referenceValue in referenceValues)
            {
                #region direct reference
                PropertyInfo propertyInfo = null;
                // A missing value reference leaves no path.
                string valueString = referenceValue.ValueReference?.TargetPath;
                string definitionRefKey = referenceValue.DefinitionReference.ToString().ToLower();
                string oriDefinitionRef = referenceValue.DefinitionReference.ToString();

                // For instance references and variation points, the target object's qualified path
                // replaces the target path. The object is registered with the module manager under
                // that same string.
                if (referenceValue.ReferenceType == ReferenceTypeEnum.InstanceRef ||
                    referenceValue.ReferenceType == ReferenceTypeEnum.VARIATION_POINT_PROXY ||
                    referenceValue.ReferenceType == ReferenceTypeEnum.VARIATION_POINT)
                {
                    if (referenceValue.ValueReference != null && referenceValue.ValueReference.TargetObject != null)
                    {
                        valueString = referenceValue.ValueReference.TargetObject.QualifiedName.FullPath;
                        if (moduleManager != null)
                        {
                            moduleManager.AddInstanceRefTargetObject(valueString, referenceValue.ValueReference.TargetObject);
                        }
                    }
                }
                if (defRefs.ContainsKey(definitionRefKey))
                {
                    try
                    {
                        propertyInfo = defRefs[definitionRefKey];
                        // The source id is recorded before the value is written, even when the
                        // value string is empty.
                        var memberVariable = Reflector.GetField(container, "_" + propertyInfo.Name);
                        SetParameterSourceGuid(memberVariable as IParameterInfo, referenceValue.Id);
                        // A backing field implementing IParametersInternal means a multi-value
                        // parameter, so the value is added as a list entry instead of being
                        // assigned.
                        if (memberVariable is IParametersInternal)
                        {
                            ImportExportBase.AddListParameter(
                                container, propertyInfo, valueString, referenceValue.Id);
                        }
                        else
                        {
                            // A null or empty reference leaves the property untouched.
                            if (!string.IsNullOrEmpty(valueString))
                            {
                                Reflector.SetProperty(container, propertyInfo.Name, valueString);
                            }
                        }
                    }
                    catch
                    {
                        EntityImportExportBase.SendMessage(new SetReferenceValueErrorMessage(rootName));
                        EntityImportExportBase.Result.Warnings++;
                    }
                }
                #endregion
                #region reference to the choice container
                else if (!string.IsNullOrEmpty(choiceContainer))
                {
                    try
                    {
                        // The part of the original-case reference returned here serves as both the
                        // property name and, with "_", the backing-field name.
                        string key = ImportExportBase.GetLastDefinitionRefPart(oriDefinitionRef);
                        object tmpContainer = Reflector.GetProperty(container, key);
                        var memberVariable = Reflector.GetField(container, "_" + key);
                        SetParameterSourceGuid(memberVariable as IParameterInfo, referenceValue.Id);
                        if (tmpContainer != null)
                        {
                            // In a multi-value container, a new element named after the choice
                            // branch is created and the reference is set on its property of the
                            // same key.
                            if (tmpContainer is IMultiValueContainer)
                            {
                                tmpContainer = Reflector.CallMethod(tmpContainer, "AddNew", new object[] { choiceContainer });
                                if (tmpContainer != null && !string.IsNullOrEmpty(valueString))
                                {
                                    Reflector.SetProperty(tmpContainer, key, valueString);
                                }
                            }
                            else
                            {
                                // Rebuilds the map from the container and overwrites the caller's
                                // defRefs by ref. If the rebuilt map lacks the key, the indexer
                                // throws and the catch below reports a warning.
                                defRefs = ImportExportBase.GetDefinitionRefProperties(
                                    container);
                                propertyInfo = defRefs[definitionRefKey];
                                if (propertyInfo != null && !string.IsNullOrEmpty(valueString))
                                {
                                    bool isList = propertyInfo.PropertyType.GetInterface("IList") != null;
                                    if (isList)
                                    {
                                        ImportExportBase.AddListParameter(
                                            container, propertyInfo, valueString, referenceValue.Id);
                                    }
                                    else
                                    {
                                        Reflector.SetProperty(container, propertyInfo.Name, valueString);
                                    }
                                }
                                // if the reference value just refers to the choice container,
                                // then set the target object to the instance ref
                                else if (!string.IsNullOrEmpty(valueString))
                                {
                                    Reflector.SetProperty(tmpContainer, key, valueString);
                                }
                            }
                        }
                        else
                        {
                            // try to get the reference value
                            if (!string.IsNullOrEmpty(valueString))
                            {
                                // When no object is found under the key, the value is set directly
                                // on the container's property of that name.
                                Reflector.SetProperty(container, key, valueString);
                            }
                        }
                    }
                    catch
                    {
                        EntityImportExportBase.SendMessage(new SetReferenceValueInChoiceContainerErrorMessage());
                        EntityImportExportBase.Result.Warnings++;
                    }
                }
                else
                {
                    // Neither a direct match nor a choice branch applies, so only a message is
                    // sent and the warning count is not raised.
                    EntityImportExportBase.SendMessage(
                        new DefinitionRefNotFoundWarningMessage(oriDefinitionRef));
                }
                #endregion
            }
        }

        /// <summary>
        /// Accepts null, so callers can pass an "as" cast result for backing fields that are not
        /// IParameterInfo.
        /// </summary>
        private static void SetParameterSourceGuid(IParameterInfo containerMemberVariable, Guid id)
        {
            if (containerMemberVariable != null)
            {
                containerMemberVariable.SourceGuid = id;
            }
        }

        /// <summary>
        /// Sets the choice enum on a choice container and returns the branch name derived from
        /// definitionRef. The enum property is the container's ChoiceEnumPropertyName, or "Choice"
        /// plus the property name when that is empty; for a property named Sel this gives
        /// "ChoiceSel". Returns null only when propertyInfo is null or the enum could not be built.
        /// </summary>
        private static string ImportEnumChoiceContainer(object container, string definitionRef, PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                return null;
            }

            // If an exception occurs after this variable is assigned, the catch still returns the
            // branch name, so the caller goes on to import that branch.
            string retValue = string.Empty;
            try
            {
                retValue = ImportExportBase.GetLastDefinitionRefPart(definitionRef);
                string choiceEnumPropertyName;
                if (!string.IsNullOrEmpty(((ContainerBase) container).ChoiceEnumPropertyName))
                {
                    choiceEnumPropertyName = ((ContainerBase) container).ChoiceEnumPropertyName;
                }
                else
                {
                    choiceEnumPropertyName = "Choice" + propertyInfo.Name;
                }

                object value = Reflector.GetProperty(container, choiceEnumPropertyName);
                // Instantiates the enum type of the property's current value, so that value must
                // not be null; otherwise the catch reports an error.
                Enum choiceValue = (Enum) Activator.CreateInstance(value.GetType());
                if (choiceValue == null)
                {
                    return null;
                }

                FieldInfo fieldInf = value.GetType().GetField(retValue);
                // When the enum has no member with that name, the branch name is returned without
                // changing the choice enum.
                if (fieldInf == null) return retValue;

                // The same int unboxing as in parameter import: only enums with an int underlying
                // type convert without an exception.
                int iEnumValue = (int) fieldInf.GetValue(choiceValue);
                object retObj = Enum.ToObject(value.GetType(), iEnumValue);
                if (retObj == null)
                {
                    return null;
                }

                Reflector.SetProperty(container, choiceEnumPropertyName, retObj);
            }
            catch
            {
                // Any failure counts as one warning, and the method returns whatever branch name
                // it had computed before the failure.
                EntityImportExportBase.SendMessage(new ImportChoiceContainerErrorMessage());
                EntityImportExportBase.Result.Warnings++;
            }
            return retValue;
        }
        #endregion
    }
}

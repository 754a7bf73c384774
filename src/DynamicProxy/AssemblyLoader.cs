/*
 * Builds a proxy subclass for each qualifying type in an assembly, compiles all of them in memory
 * with the C# CodeDom provider, and records the resulting types. The constructor scans the
 * assembly and fills TargetTypes. Generate then emits one class per target through AddOneType,
 * which adds the constructor, the IProxyTargetProvider members and, through MakeMethod and its
 * Invoke helpers, overrides whose bodies call the interceptor's before, replace, after and
 * trailing methods around a call to the wrapped target or the base class. Each generated class
 * keeps the target and interceptor in fields, plus one MethodContext field per intercepted method
 * that its constructor creates. Proxy types reach TypeDict, keyed by the target type's full name,
 * only when compilation reports nothing in Errors.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.IO;
using Microsoft.CSharp;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Linq;

namespace Agilent.SS.Framework.DynamicProxy
{
    
    /// <summary>
    /// Class AssemblyLoader
    /// </summary>
    public class AssemblyLoader : AssemblyLoaderBase
    {
        
        /// <summary>
        /// Shared by every Generate call. Generate adds the in-memory flag and all references to
        /// this object, so callers can add further settings through the CompilerParameters property
        /// before calling Generate.
        /// </summary>
        private System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters();
        private System.Collections.Generic.List<string> nameSpaces = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Names of the fields emitted into every proxy class. All generator methods build their
        /// references from these strings, so the generated constructor, accessors and call sites
        /// stay consistent with the field declarations.
        /// </summary>
        private string targetFieldName = "m_target";
        private string interceptorFieldName = "m_interceptor";
        private string proxyClosedFieldName = "m_proxyClosed";
        private string proxyContextFieldName = "m_proxyContext";
        
        /// <summary>
        /// Gets list of compiler parameter.
        /// </summary>
        public System.CodeDom.Compiler.CompilerParameters CompilerParameters
        {
            get
            {
                return this.compilerParameters;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the AssemblyLoader class.
        /// </summary>
        /// <param name="assembly"></param>
        /// <param name="namespacePattern"></param>
        public AssemblyLoader(System.Reflection.Assembly assembly, string namespacePattern) : 
                base(assembly, namespacePattern)
        {
            // An empty GeneratedCodeFile means Generate writes no source file. Init runs here, so
            // TargetTypes is complete as soon as the object exists.
            this.GeneratedCodeFile = string.Empty;
            this.Init();
        }
        
        /// <summary>
        /// initialize
        /// </summary>
        private void Init()
        {
			// Every type of the assembly is examined, but only types whose namespace matches
			// NamespacePattern become candidates.
			System.Type[] types = this.Assembly.GetTypes();
			
			// only loads classes in the namespaces matching the pattern
			var agilentNamespaces = (from t in types
							 where t.Namespace != null
							 select t.Namespace).Distinct();

            // Regex.IsMatch finds the pattern anywhere in the name unless it is anchored; e.g. the
            // pattern Core matches both Core and App.Core.Data.
            var supportNamesSpaces = from ns in agilentNamespaces
                                     where Regex.IsMatch(ns, this.NamespacePattern)
                                     select ns;

			// The namespaces are distinct, so each type pairs with at most one entry and the query
			// below yields no duplicates.
			this.nameSpaces.AddRange(supportNamesSpaces);
			// A subclass is generated for each candidate, so a type must derive from
			// MarshalByRefObject and be neither sealed nor abstract. It must be public and
			// top-level, because IsPublic is false for nested types. Types implementing IComponent
			// or IList are left out.
			var subTypes = (from t in types 
							from ns in this.nameSpaces
							where t != null && ns.Equals(t.Namespace)
							&& typeof(MarshalByRefObject).IsAssignableFrom(t) 
							&& !typeof(IComponent).IsAssignableFrom(t) 
							&& t.IsPublic 
							&& (!t.IsSealed) 
							&& !t.IsAbstract
                            && !typeof(System.Collections.IList).IsAssignableFrom(t)
							select t).ToArray();
							
			System.Type[] array = subTypes;
			foreach (System.Type type in array)
			{
                // Passing false ignores a ClassExcludeAttribute inherited from a base class, so
                // only a type that carries the attribute itself is skipped.
                ClassExcludeAttribute[] attributes = type.GetCustomAttributes(typeof(ClassExcludeAttribute), false) as ClassExcludeAttribute[];
                if ((attributes != null) && (attributes.Length > 0))
                {
                    continue;
                }
                else
                {
                    // guarantee having parameterless constructor
                    ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
                    // The generated constructor calls the base constructor with no arguments, so a
                    // type without a public parameterless constructor cannot be subclassed and is
                    // dropped. GetConstructor with Type.EmptyTypes finds public constructors only.
                    if (ctor != null) this.TargetTypes.Add(type);
                }
			}
        }
        
        /// <summary>
        /// Generate 
        /// </summary>
        public override void Generate()
        {
            // Spaces are removed because the assembly name becomes a namespace; e.g. an assembly
            // named My Lib gives MyLib.Generated.
            string numSpace = Assembly.GetName().Name.Replace(" ", "") + ".Generated";
            CodeDomProvider codeDomProvider = new CSharpCodeProvider();
            CodeCompileUnit codeCompileUnit = new CodeCompileUnit();
            CodeNamespace ns = new CodeNamespace(numSpace);
            codeCompileUnit.Namespaces.Add(ns);
            ns.Imports.Add(new CodeNamespaceImport("System"));
            ns.Imports.Add(new CodeNamespaceImport("System.Collections"));
            // Holds the full proxy class name for each target in TargetTypes order, so index i
            // later pairs the compiled type with TargetTypes[i].
            List<string> explicitTypeNames = new List<string>();
            for (int i = 0; i < this.TargetTypes.Count; ++i)
            {
                var explicitTypeName = this.AddOneType(ns, this.TargetTypes[i]);
                explicitTypeNames.Add(explicitTypeName);
            }

            // The compiled assembly stays in memory. System.dll and the executing assembly, which
            // contains this loader, are referenced in every case.
            this.compilerParameters.GenerateInMemory = true;
            this.compilerParameters.ReferencedAssemblies.Add("System.dll");
            Assembly exeAsm = Assembly.GetExecutingAssembly();
            this.compilerParameters.ReferencedAssemblies.Add(exeAsm.Location);

            // When the targets come from another assembly, that assembly and the files it
            // references are added, so the generated subclasses compile against them.
            if (!object.ReferenceEquals(exeAsm, this.Assembly))
            {
                this.compilerParameters.ReferencedAssemblies.Add(this.Assembly.Location);
                var dirLoadFile = Path.GetDirectoryName(this.Assembly.Location);
                var dirAsmRef = Path.GetDirectoryName(exeAsm.Location);
                foreach (var assemblyName in this.Assembly.GetReferencedAssemblies())
                {
                    // Each reference is looked for first beside the target assembly. If the two
                    // folders differ and the file is missing, it is looked for beside the
                    // executing assembly; e.g. reference Foo of a target in folder A is tried as
                    // A\Foo.dll, then as B\Foo.dll for the loader's folder B. A reference found in
                    // neither place is not added.
                    var refFilename = Path.Combine(dirLoadFile, assemblyName.Name + ".dll");
                    if (!dirAsmRef.Equals(dirLoadFile, StringComparison.OrdinalIgnoreCase) && !File.Exists(refFilename))
                        refFilename = Path.Combine(dirAsmRef, assemblyName.Name + ".dll");

                    if (File.Exists(refFilename))
                    {
                        var bFound = false;
                        // Duplicates are detected by file name only, so a file whose name is
                        // already referenced is not added again, even from another folder.
                        foreach (var file in this.compilerParameters.ReferencedAssemblies)
                        {
                            var filename = Path.GetFileName(refFilename);
                            var referencedFilename = Path.GetFileName(file);
                            if (filename == referencedFilename)
                            {
                                bFound = true;
                            }
                        }
                        if (!bFound)
                        {
                            this.compilerParameters.ReferencedAssemblies.Add(refFilename);
                        }
                    }
                }
            }

            // ManualReferenceFiles are added as given, after the automatic references and without
            // the file-name check.
            foreach (var name in this.ManualReferenceFiles)
            {
                var refFilename = name;
                this.compilerParameters.ReferencedAssemblies.Add(refFilename);
            }

            // The source is written before compiling, so the file exists for inspection even when
            // compilation fails.
            if (!string.IsNullOrEmpty(this.GeneratedCodeFile))
            {
                using (StreamWriter sw = new StreamWriter(GeneratedCodeFile))
                {
                    CodeGeneratorOptions options = new CodeGeneratorOptions();
                    codeDomProvider.GenerateCodeFromCompileUnit(codeCompileUnit, sw, options);

                }
            }

            // The whole namespace is compiled as one unit. A single entry in Errors from any proxy
            // therefore leaves every target without a proxy, and the entries are only written to
            // Trace.
            CompilerResults results = codeDomProvider.CompileAssemblyFromDom(this.compilerParameters, codeCompileUnit);

            if (results.Errors.Count == 0)
            {
                for (int i = 0; i < this.TargetTypes.Count; ++i)
                {
					var explicitType = results.CompiledAssembly.GetType(explicitTypeNames[i]);
					// GetType returns null for a name it cannot find. An existing TypeDict entry
					// for the same target name is kept, so the first registered proxy wins.
					if (explicitType != null && !this.TypeDict.ContainsKey(this.TargetTypes[i].FullName))
                        this.TypeDict.Add(this.TargetTypes[i].FullName, explicitType);
                }
            }
            else
            {
                foreach (var error in results.Errors)
                    Trace.WriteLine(error);
            }
        }

        /// <summary>
        /// Adds one proxy class for targetType to ns and returns its full name. The class derives
        /// from targetType, stores a target instance and an interceptor, implements
        /// IProxyTargetProvider explicitly and overrides each method from GetValidMethodList.
        /// Accessor bodies are collected in dictPropInfo and emitted as properties at the end.
        /// </summary>
        private string AddOneType(System.CodeDom.CodeNamespace ns, Type targetType)
        {
			// The index in TargetTypes keeps names unique when two targets share a simple name;
			// e.g. Foo at index 3 becomes ProxyFoo3.
			CodeTypeDeclaration typeDeclaration = new CodeTypeDeclaration("Proxy" + targetType.Name + this.TargetTypes.IndexOf(targetType));
            ns.Types.Add(typeDeclaration);
            // The base class is added here, before MakeIProxyTargetProvider adds the interface,
            // because C# requires the base class to come first in the base list.
            typeDeclaration.BaseTypes.Add(new CodeTypeReference(targetType));

            var targetField = new CodeMemberField(targetType, this.targetFieldName);
            var interceptorField = new CodeMemberField(typeof(AppInterceptor), this.interceptorFieldName);
			typeDeclaration.Members.Add(targetField);
			typeDeclaration.Members.Add(interceptorField);
            
            // MakeConstructor must run before MakeMethod, because MakeMethod appends per-method
            // statements to this constructor.
            var codeCtor = MakeConstructor(targetType, typeDeclaration);
            this.MakeIProxyTargetProvider(typeDeclaration);

            var interceptorAppInterceptor = typeof(AppInterceptor);

            // Only methods in this list get overrides or accessor bodies.
            var methodList = AssemblyLoader.GetValidMethodList(targetType, interceptorAppInterceptor);


            var methodInfos = ReflectionCache.GetMethods(targetType);
            var interceptorMethodInfos = ReflectionCache.GetMethods(interceptorAppInterceptor);

            // Attributes are gathered for every target and interceptor method, because MakeMethod
            // looks up both the interceptor's methods and the overridden method in this
            // dictionary.
            var dictMethodAttribute = new Dictionary<MethodInfo, AttributeCollection>();
            foreach (var item in methodInfos)
            {
                var item1 = item;
                var attributes = ReflectionCache.GetCustomAttributes(item1);
                // Uses indexer assignment rather than Add, so a method returned twice is stored
                // once without an exception.
                dictMethodAttribute[item] = new AttributeCollection(attributes);
            }

            foreach (var item in interceptorMethodInfos)
            {
                var item1 = item;
                var attributes = ReflectionCache.GetCustomAttributes(item1);
                dictMethodAttribute[item] = new AttributeCollection(attributes);
            }

            // Keyed by property name. Add throws if two properties share a name, e.g. overloaded
            // indexers that are both named Item.
            var dictPropInfo = new Dictionary<string, System.CodeDom.CodeMemberProperty>();
            var propertyInfos = ReflectionCache.GetProperties(targetType);
            foreach (var propInfo in propertyInfos)
            {
                var codeProperty = new CodeMemberProperty();
                codeProperty.Name = propInfo.Name;
                codeProperty.Type = new CodeTypeReference(propInfo.PropertyType);
                // Every property is declared public override, but only those whose accessors
                // MakeMethod fills in are emitted.
                codeProperty.Attributes = MemberAttributes.Public | MemberAttributes.Override;
                // An indexer keeps its index parameters, so it is emitted as this[...].
                foreach (var indexParameter in propInfo.GetIndexParameters())
                    codeProperty.Parameters.Add(new CodeParameterDeclarationExpression(indexParameter.ParameterType, indexParameter.Name));
                dictPropInfo.Add(propInfo.Name, codeProperty);
            }

            bool hasMethodContext = false;
            for (int i = 0; i < methodList.Count; ++i)
            {
                // MakeMethod returns true when it created a MethodContext field; that field needs
                // the mi local declared in the constructor.
                bool isEntered = this.MakeMethod(typeDeclaration, codeCtor, dictMethodAttribute, dictPropInfo, methodList[i], interceptorMethodInfos, i);
                if (isEntered)
                    hasMethodContext = true;
            }

            if (!hasMethodContext)
            {
                // Index 2 is the mi declaration that MakeConstructor adds after the two field
                // assignments. When no context field exists, nothing assigns mi, so the
                // declaration is dropped.
                codeCtor.Statements.RemoveAt(2);
            }

            foreach (var propInfo in dictPropInfo)
            {
                // A property whose accessors were never filled, e.g. because all of them were
                // excluded, is left out of the class.
                if (propInfo.Value.HasGet || propInfo.Value.HasSet)
                {
                    typeDeclaration.Members.Add(propInfo.Value);
                }
            }

            // Generate later passes this full name to the compiled assembly's GetType.
            string explicitTypeName = ns.Name + "." + typeDeclaration.Name;
            return explicitTypeName;
        }
        
        /// <summary>
        /// Makes the constructor.
        /// </summary>
        /// <param name="baseType">Type of the base.</param>
        /// <param name="typeDeclaration">The type declaration.</param>
        /// <returns>CodeConstructor.</returns>
		private CodeConstructor MakeConstructor(System.Type baseType, CodeTypeDeclaration typeDeclaration)
        {
            // Emits public Proxy(T target, AppInterceptor interceptor) with statements in a fixed
            // order: assign m_target, assign m_interceptor, declare mi. AddOneType removes index 2
            // by position and AddMethodContext appends after it, so this order must be kept. No
            // base arguments are given, so the parameterless base constructor runs first.
            CodeConstructor retVal = new CodeConstructor();
            retVal.Attributes = MemberAttributes.Public;
			retVal.Parameters.Add(new CodeParameterDeclarationExpression(baseType, "target"));
            retVal.Parameters.Add(new CodeParameterDeclarationExpression(typeof(AppInterceptor), "interceptor"));
            retVal.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(targetFieldName), new CodeVariableReferenceExpression("target")));
            retVal.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(interceptorFieldName), new CodeVariableReferenceExpression("interceptor")));
            retVal.Statements.Add(new CodeVariableDeclarationStatement(typeof(System.Reflection.MethodInfo), "mi"));

            typeDeclaration.Members.Add(retVal);
            return retVal;
        }

        /// <summary>
        /// Gets the valid method list.
        /// </summary>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="interceptorType">Type of the interceptor.</param>
        /// <returns>List[MethodInfo].</returns>
        private static List<MethodInfo> GetValidMethodList(System.Type targetType, System.Type interceptorType)
        {
            // Exclusions come from MethodExcludeAttribute instances on the interceptor type, not
            // on the target. An attribute with null Names adds nothing.
            var columns = from attr in ReflectionCache.GetCustomAttributes(interceptorType)
                          where attr is MethodExcludeAttribute
                          select attr as MethodExcludeAttribute;

            List<string> excludeMethods = new List<string>();
            foreach (var item in columns)
            {
                if (item.Names != null)
                {
                    foreach (var name in item.Names)
                    {
                        excludeMethods.Add(name);
                    }
                }
            }

            // Names of the IProxyTargetProvider members are excluded as well, so a target method
            // with one of these names gets no override.
            MethodInfo[] proxyTargetMethods = ReflectionCache.GetMethods(typeof(IProxyTargetProvider));
            foreach (var proxyMethod in proxyTargetMethods)
            {
                excludeMethods.Add(proxyMethod.Name);
            }

            List<MethodInfo> methodList = new List<MethodInfo>();
            MethodInfo[] targetMethodInfo = ReflectionCache.GetMethods(targetType);
            foreach (var item in targetMethodInfo)
            {
                MethodInfo item1 = item;

                // Only virtual, non-sealed methods visible outside the assembly can be overridden.
                // IsFinal also catches interface implementations that are not declared virtual.
                if (item1.IsPrivate) continue;
                if (!item1.IsVirtual) continue; // inherit from MarshalByRefObject
                if (item1.IsFinal) continue;
                if (item1.IsAssembly) continue;

                if (item1.DeclaringType.Equals(typeof(object)) && !item1.IsVirtual)
                {
                    continue; //no part from Object
                }

                // C# does not allow Finalize to be overridden as a method, so it is skipped.
                if (item1.DeclaringType.Equals(typeof(object)) && "Finalize".Equals(item1.Name))
                {
                    continue;
                }    
                // GetHashCode and Equals are skipped by name, whatever their declaring type or
                // overload.
                if (item1.Name.Equals("GetHashCode") || item1.Name.Equals("Equals")) continue;

                // CreateObjRef and InitializeLifetimeService come from MarshalByRefObject, which
                // every target inherits.
                if (item1.Name.Equals("CreateObjRef") || item1.Name.Equals("InitializeLifetimeService")) continue;

                bool ignoreIt = false;
                // Matching is by exact, case-sensitive name, so every overload of an excluded name
                // is dropped.
                foreach (var name in excludeMethods)
                {
                    if (item1.Name.Equals(name))
                    {
                        ignoreIt = true;
                        break;
                    }
                }

                if (ignoreIt)
                    continue;

                methodList.Add(item1);
            }

            return methodList;
        }

        /// <summary>
        /// Makes the proxy implement IProxyTargetProvider explicitly. GetInterceptor and
        /// GetProxyTarget return the two fields set by the constructor, and ProxyClosed and
        /// ProxyContext are plain get/set properties over the new fields m_proxyClosed and
        /// m_proxyContext. Explicit implementation keeps these members off the proxy's public
        /// surface, so they cannot clash with the target's own members.
        /// </summary>
        private void MakeIProxyTargetProvider(System.CodeDom.CodeTypeDeclaration typeDeclaration)
        {
            //the following codes are the implementation of the IProxyTargetProvider Interface
            typeDeclaration.BaseTypes.Add(typeof(IProxyTargetProvider));

            CodeMemberMethod interceptorProvider = new CodeMemberMethod();
            interceptorProvider.PrivateImplementationType = new CodeTypeReference(typeof(IProxyTargetProvider));
            interceptorProvider.Name = "GetInterceptor";
            interceptorProvider.ReturnType = new CodeTypeReference("System.Object");
            // CodeArgumentReferenceExpression prints as a bare name here, and that name resolves
            // to the generated field.
            interceptorProvider.Statements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression(this.interceptorFieldName)));

            CodeMemberMethod targetProvider = new CodeMemberMethod();
            targetProvider.PrivateImplementationType = new CodeTypeReference(typeof(IProxyTargetProvider));
            targetProvider.Name = "GetProxyTarget";
            targetProvider.ReturnType = new CodeTypeReference("System.Object");
            targetProvider.Statements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression(this.targetFieldName)));

            typeDeclaration.Members.Add(interceptorProvider);
            typeDeclaration.Members.Add(targetProvider);

            // ProxyClosed is only stored; no generated method reads it.
            CodeMemberField proxyClosed = new CodeMemberField(typeof(bool), this.proxyClosedFieldName);
            CodeMemberProperty closedProvider = new CodeMemberProperty();
            closedProvider.Name = "ProxyClosed";
            closedProvider.Type = new CodeTypeReference(typeof(bool));
            closedProvider.PrivateImplementationType = new CodeTypeReference(typeof(IProxyTargetProvider));
            closedProvider.SetStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(this.proxyClosedFieldName), new CodeVariableReferenceExpression("value")));
            closedProvider.GetStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression(this.proxyClosedFieldName)));
            typeDeclaration.Members.Add(proxyClosed);
            typeDeclaration.Members.Add(closedProvider);

            CodeMemberField proxyContext = new CodeMemberField(typeof(object), this.proxyContextFieldName);
            CodeMemberProperty contextProvider = new CodeMemberProperty();
            contextProvider.Name = "ProxyContext";
            contextProvider.Type = new CodeTypeReference(typeof(object));
            contextProvider.PrivateImplementationType = new CodeTypeReference(typeof(IProxyTargetProvider));
            contextProvider.SetStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(this.proxyContextFieldName), new CodeVariableReferenceExpression("value")));
            contextProvider.GetStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression(this.proxyContextFieldName)));

            typeDeclaration.Members.Add(proxyContext);
            typeDeclaration.Members.Add(contextProvider);
        }
		
		/// <summary>
		/// Builds the override of item and returns whether a MethodContext field was created for
		/// it. Each interceptor method whose MethodFilterAttribute selects item goes into one of
		/// four lists. The body is assembled as: declare result, fill the context, before calls,
		/// target or replace call, record result, after calls, copy back modified values, all
		/// optionally inside a lock on m_interceptor, then the trailing calls and the return.
		/// Accessors named get_ or set_ fill the matching property instead.
		/// </summary>
		private bool MakeMethod(CodeTypeDeclaration typeDeclaration, CodeConstructor codeCtor, Dictionary<MethodInfo, AttributeCollection> dictAttribute, Dictionary<string, CodeMemberProperty> dictProperty, System.Reflection.MethodInfo item, MethodInfo[] interceptorMethods, int index)
        {
			List<MethodInfo> beforeMethods = new List<MethodInfo>();
            List<MethodInfo> replaceMethods = new List<MethodInfo>();
            List<MethodInfo> afterMethods = new List<MethodInfo>();
            List<MethodInfo> finallyMethods = new List<MethodInfo>();
			
			var itemParamInfos = item.GetParameters();
            bool hasReturnValues = false;

			bool usedLock = false;
			bool usedReturnValue = false;
			// Interceptors are considered in the order interceptorMethods lists them, and each
			// list keeps that order.
			foreach (var interceptor in interceptorMethods)
			{
				var attriColletions = dictAttribute[interceptor];
				if (attriColletions == null)
					continue;
				var methodFilterAttr = attriColletions[typeof(MethodFilterAttribute)] as MethodFilterAttribute;
				if (methodFilterAttr != null)
				{
                    var itemAttrs = dictAttribute[item];
                    bool includeMethod = false;

                    if (methodFilterAttr.AttributeType != null && itemAttrs != null)
                    {
                        foreach (var attr in itemAttrs)
                        {
                            // Attribute types are compared exactly, so an attribute derived from
                            // AttributeType does not select the method.
                            if (attr.GetType() == methodFilterAttr.AttributeType)
                            {
                                includeMethod = true;
                                break;
                            }
                        }
                    }

                    // Either test is enough; e.g. Pattern ^Set includes a method named SetValue
                    // even when it lacks the attribute.
                    if (!string.IsNullOrEmpty(methodFilterAttr.Pattern) && Regex.IsMatch(item.Name, methodFilterAttr.Pattern, RegexOptions.CultureInvariant))
                        includeMethod = true;
                    if (!includeMethod)
                        continue;

					// These flags are set before the signature check below. An interceptor that
					// matches but is then skipped still makes the body locked or record its return
					// value.
					if ((methodFilterAttr.Mode & EntryMode.Lock) == EntryMode.Lock)
						usedLock = true;					
					if ((methodFilterAttr.Mode & EntryMode.RecordReturnValue) == EntryMode.RecordReturnValue)
						usedReturnValue = true;
					
					var subParam = interceptor.GetParameters();
					// The generated code calls interceptors with one MethodContext argument, so
					// only methods with exactly that signature are used.
					if (subParam.Length != 1 || !subParam[0].ParameterType.Equals(typeof(MethodContext)))
						continue;
					// The first satisfied mode wins, so a filter with both Pre and Post becomes
					// only a before call. Replace needs a return type the method's result can
					// hold, or object, which is cast at the call.
					if((methodFilterAttr.Mode & EntryMode.Pre) == EntryMode.Pre && interceptor.ReturnParameter.ParameterType.Equals(typeof(void)))
					{
						beforeMethods.Add(interceptor);
					}
					else if((methodFilterAttr.Mode & EntryMode.Replace) == EntryMode.Replace && (item.ReturnType.IsAssignableFrom(interceptor.ReturnType) || interceptor.ReturnType.Equals(typeof(object))))
					{
						replaceMethods.Add(interceptor);
					}
					else if((methodFilterAttr.Mode & EntryMode.Post) == EntryMode.Post && interceptor.ReturnParameter.ParameterType.Equals(typeof(void)))
					{
						// A locked post call runs inside the optional lock with the other
						// statements. Otherwise it goes to the trailing list, which is appended
						// after the lock.
						if(methodFilterAttr.IsLocked)
							afterMethods.Add(interceptor);
						else
							finallyMethods.Add(interceptor);
					}
				}
			}

            // Getters of value types and strings never get a context, so their property getter
            // just reads the target with no interceptor calls. Every other method gets a context
            // as soon as any list is non-empty.
            if (item.Name.StartsWith("get_", StringComparison.Ordinal) &&
                (item.ReturnType.IsValueType || item.ReturnType == typeof(string)))
            {
                hasReturnValues = false;
            }
            else
            {
                hasReturnValues = beforeMethods.Count > 0 || replaceMethods.Count > 0 || afterMethods.Count > 0 || finallyMethods.Count > 0;
            }

			// A null context field turns every helper that takes it into a no-op, so the override
			// then only forwards the call.
			CodeMemberField methodCtxField = hasReturnValues ? AddMethodContext(typeDeclaration, codeCtor, item, index) : null;

            CodeMemberMethod codeMethod = new CodeMemberMethod();
            codeMethod.Name = item.Name;
            codeMethod.Attributes = MemberAttributes.Public | MemberAttributes.Override;

            foreach (var param in itemParamInfos)
            {
                var typeName = param.ParameterType.ToString();
                // ToString of a by-ref type ends in an ampersand, e.g. System.Int32& becomes
                // System.Int32. The ref or out direction is set separately below.
                CodeParameterDeclarationExpression codeParamExp = new CodeParameterDeclarationExpression(param.ParameterType.IsByRef ? typeName.Substring(0, typeName.Length - 1) : typeName, param.Name);
                if (param.ParameterType.IsByRef && !param.IsOut)
                {
                    codeParamExp.Direction = FieldDirection.Ref;
                }
                else if (param.IsOut)
                {
                    codeParamExp.Direction = FieldDirection.Out;
                }
                codeMethod.Parameters.Add(codeParamExp);
            }
            codeMethod.ReturnType = new System.CodeDom.CodeTypeReference(item.ReturnType);

			// result is declared outside the optional lock, so the return statement emitted after
			// the lock can still see it.
			DefineReturnVariable(item.ReturnType, codeMethod.Statements);

            // Collected apart from codeMethod.Statements so the whole block can be moved into a
            // lock statement in one step.
            System.CodeDom.CodeStatementCollection statements = new System.CodeDom.CodeStatementCollection();

			InvokeAssignParameterMethod(itemParamInfos, methodCtxField, statements);

			InvokeInterceptorMethod(beforeMethods, methodCtxField, statements);

			// Without a Replace interceptor, the call goes to m_target when it is set and
			// otherwise to the base implementation.
			if (replaceMethods.Count == 0)
				InvokeTargetMethod(item, itemParamInfos, statements);
			else
				InvokeReplaceMethod(item, itemParamInfos, replaceMethods, methodCtxField, statements);

			// Recording comes before the after calls, so they can read ReturnValue from the
			// context.
			if (usedReturnValue)
				InvokeAssingReturnValueMethod(item, methodCtxField, statements);

			InvokeInterceptorMethod(afterMethods, methodCtxField, statements);

			// Runs after the after calls, so a value they store in the context with
			// IsReturnValueModified set replaces result or the by-ref arguments.
			ModifyReturnValue(itemParamInfos, item.ReturnType, methodCtxField, statements);
			
			// The whole body is wrapped in a lock on m_interceptor; while the base constructor runs
			// the interceptor is still null and no lock is taken.
			if (usedLock)
			{
				var lockStatement = new CodePatternLock(new CodeVariableReferenceExpression(interceptorFieldName));
				lockStatement.Statements.AddRange(statements);
				statements = lockStatement;
			}

            codeMethod.Statements.AddRange(statements);

            // The trailing calls are appended after the lock block as ordinary statements, not in
            // a try/finally block, so they run only when the body completes normally.
            System.CodeDom.CodeStatementCollection finallyStatements = new System.CodeDom.CodeStatementCollection();
            InvokeInterceptorMethod(finallyMethods, methodCtxField, finallyStatements);
            codeMethod.Statements.AddRange(finallyStatements);

            if (!item.ReturnType.Equals(typeof(void)))
                codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("result")));

            bool isProperty = false;
            // The length check keeps the name after the prefix non-empty; e.g. set_Count maps to
            // property Count, and the indexer accessor get_Item maps to Item.
            if (item.Name.Length > 4 && (item.Name.StartsWith("set_", StringComparison.Ordinal) || item.Name.StartsWith("get_", StringComparison.Ordinal)))
            {
                var propName = item.Name.Substring(4);
                if (dictProperty.ContainsKey(propName))
                {
                    var codeProperty = dictProperty[propName];

                    var codePropertyStatements = new System.CodeDom.CodeStatementCollection();
                    // Each accessor body is filled only once. A later method with the same
                    // accessor name finds statements already present and is skipped, yet it is
                    // still not emitted as a method.
                    if (item.Name.StartsWith("set_", StringComparison.Ordinal) && codeProperty.SetStatements.Count == 0)
                    {
                        // The setter's parameters include value, plus the index parameters for an
                        // indexer, so the context's Parameter array holds the new value.
                        InvokeAssignParameterMethod(itemParamInfos, methodCtxField, codePropertyStatements);

                        // HasGet is true here only if this property's getter came earlier in
                        // methodList and its statements were already added, so OldValue is
                        // recorded only in that case.
                        if (codeProperty.HasGet)
                            InvokeAssignOldValueMethod(itemParamInfos, methodCtxField, codeProperty, codePropertyStatements, targetFieldName);

                        InvokeInterceptorMethod(beforeMethods, methodCtxField, codePropertyStatements);

                        if (replaceMethods.Count == 0)
                            InvokeTargetMethodInPropertySet(codeProperty, codePropertyStatements);
                        else
                            InvokeReplaceMethodInPropertySet(item, codeProperty, replaceMethods, methodCtxField, codePropertyStatements);

                        InvokeInterceptorMethod(afterMethods, methodCtxField, codePropertyStatements);

						if (usedLock)
						{
							var lockStatement = new CodePatternLock(new CodeVariableReferenceExpression(interceptorFieldName));
							lockStatement.Statements.AddRange(codePropertyStatements);
							codePropertyStatements = lockStatement;
						}

                        codeProperty.SetStatements.AddRange(codePropertyStatements);
                        codeProperty.SetStatements.AddRange(finallyStatements);
                    }
                    else if (item.Name.StartsWith("get_", StringComparison.Ordinal) && codeProperty.GetStatements.Count == 0)
                    {
                        DefineReturnVariable(item.ReturnType, codeProperty.GetStatements);
                        // Value-type and string getters have no context and only read from the
                        // target or base. Other getters follow the method path but go through the
                        // property or indexer, and they skip the copy-back step that
                        // ModifyReturnValue does for methods.
                        if (item.ReturnType.IsValueType || item.ReturnType == typeof(string))
                        {
                            InvokeTargetMethodInPropertyGet(codeProperty, codePropertyStatements);
                        }
                        else
                        {
                            InvokeAssignParameterMethod(itemParamInfos, methodCtxField, codePropertyStatements);

                            InvokeInterceptorMethod(beforeMethods, methodCtxField, codePropertyStatements);

                            if (replaceMethods.Count == 0)
                                InvokeTargetMethodInPropertyGet(codeProperty, codePropertyStatements);
                            else
                                InvokeReplaceMethodInPropertyGet(item, codeProperty, replaceMethods, methodCtxField, codePropertyStatements);

                            

                            if (usedReturnValue)
                                InvokeAssingReturnValueMethod(item, methodCtxField, codePropertyStatements);

                            InvokeInterceptorMethod(afterMethods, methodCtxField, codePropertyStatements);

							if (usedLock)
							{
								var lockStatement = new CodePatternLock(new CodeVariableReferenceExpression(interceptorFieldName));
								lockStatement.Statements.AddRange(codePropertyStatements);
								codePropertyStatements = lockStatement;
							}
                        }
                        codeProperty.GetStatements.AddRange(codePropertyStatements);
                        // Trailing calls come after the optional lock and before result is
                        // returned.
                        codeProperty.GetStatements.AddRange(finallyStatements);
                        codeProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("result")));
                    }
                    isProperty = true;
                }
            }

            // C# overrides accessors only through the property, so accessor methods that fill a
            // property are not emitted as methods.
            if (!isProperty)
            {
                typeDeclaration.Members.Add(codeMethod);
            }

            return hasReturnValues;
        }

        /// <summary>
        /// Emits result initialised to new T() for value types, e.g. int result = new int(), or to
        /// null otherwise. Void methods get no variable.
        /// </summary>
        private static void DefineReturnVariable(Type returnType, CodeStatementCollection statements)
        {
            if (!returnType.Equals(typeof(void)))
            {
                if (returnType.IsValueType)
                {
                    statements.Add(new CodeVariableDeclarationStatement(returnType, "result", new CodeObjectCreateExpression(returnType)));
                }
                else
                {
                    statements.Add(new CodeVariableDeclarationStatement(returnType, "result", new CodePrimitiveExpression(null)));
                }
            }
        }

        private static void InvokeAssignOldValueMethod(ParameterInfo[] itemParamInfos, CodeMemberField methodContextField, CodeMemberProperty codeProperty, CodeStatementCollection statements, string targetFieldName)
        {
            // Applies only to a setter with one parameter, not an indexer. When both the target
            // and the context exist, it stores the target's current property value in OldValue
            // before the before calls run.
            if (methodContextField == null) return;

            if (itemParamInfos.Length == 1)
            {
                var leftExp = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(targetFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                var rightExp = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(methodContextField.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                var condBoth = new CodeConditionStatement(new CodeBinaryOperatorExpression(leftExp, CodeBinaryOperatorType.BooleanAnd, rightExp));
                condBoth.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(methodContextField.Name), "OldValue"), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(targetFieldName), codeProperty.Name)));
                statements.Add(condBoth);
            }

        }

        private static void InvokeAssingReturnValueMethod(MethodInfo item, CodeMemberField methodContextField, System.CodeDom.CodeStatementCollection statements)
        {
            if (methodContextField == null) return;
            if (item.ReturnType != typeof(void))
            {
                // Copies result into the context's ReturnValue. Nothing is emitted for void
                // methods.
                var cond = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(methodContextField.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                var condState = new CodeConditionStatement(cond);
                condState.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(methodContextField.Name), "ReturnValue"), new CodeVariableReferenceExpression("result")));
                statements.Add(condState);
            }
        }
		
		private static void InvokeAssignParameterMethod(ParameterInfo[] itemParamInfos, CodeMemberField methodContextField, System.CodeDom.CodeStatementCollection statements)
        {
            if (methodContextField == null) return;

            // initialize some values
            var cond = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(methodContextField.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
            // The context is one field per proxy and method and is reused by every call, so this
            // reset keeps a flag set during an earlier call from carrying over. The null check
            // covers virtual calls made while the base constructor runs, before the proxy
            // constructor has created the contexts.
            var condState = new CodeConditionStatement(cond);
            condState.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(methodContextField.Name), "IsReturnValueModified"), new CodePrimitiveExpression(false)));

            statements.Add(condState);

            if (itemParamInfos.Length != 0)
            {
                // E.g. parameters (int a, out string b) give new object[] { a,
                // default(System.String) }. Slots keep parameter positions, and ModifyReturnValue
                // relies on this when it copies by-ref values back.
                CodeArrayCreateExpression codeArray = new CodeArrayCreateExpression();
                codeArray.CreateType = new CodeTypeReference(typeof(object));
                // Out parameters are not yet assigned on entry, so their slot holds default(T)
                // instead of reading the variable; T is the element type of the by-ref type.
                var ienExpression = from pi in itemParamInfos
                                    select ((pi.IsOut) ? (new CodeDefaultValueExpression(new CodeTypeReference(pi.ParameterType.IsByRef ? pi.ParameterType.GetElementType() : pi.ParameterType))) : (new CodeVariableReferenceExpression(pi.Name)) as System.CodeDom.CodeExpression);
                CodeExpressionCollection codeExpress = new CodeExpressionCollection(ienExpression.ToArray());
                codeArray.Initializers.AddRange(codeExpress);
                condState.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(methodContextField.Name), "Parameter"), codeArray));
            }
        }

        /// <summary>
        /// Emits a call to the first Replace interceptor only. When m_interceptor is set, that
        /// call's result, cast to the method's return type, becomes result. When it is null, the
        /// base implementation runs rather than m_target.
        /// </summary>
        private void InvokeReplaceMethod(MethodInfo item, ParameterInfo[] itemParamInfos, List<MethodInfo> listReplace, CodeMemberField methodContextField, System.CodeDom.CodeStatementCollection statements)
        {
            if (methodContextField == null) return;

            var subMethodInfo = listReplace[0];
            // invoke interceptor's method
            var interceptorMethodInvoke = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), subMethodInfo.Name);
            interceptorMethodInvoke.Parameters.Add(new CodeVariableReferenceExpression(methodContextField.Name));

            // invoke original method
            CodeMethodInvokeExpression theMethodInvoke = new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), item.Name);
            foreach (ParameterInfo pi in itemParamInfos)
            {
                CodeExpression param = new CodeVariableReferenceExpression(pi.Name);
                // C# requires ref and out arguments to carry their keyword at the call site. A
                // by-ref parameter marked out is passed as out.
                if (pi.ParameterType.IsByRef || pi.IsOut)
                    param = new CodeDirectionExpression((pi.ParameterType.IsByRef && !pi.IsOut) ? FieldDirection.Ref : FieldDirection.Out, param);
                theMethodInvoke.Parameters.Add(param);
            }

            CodeConditionStatement codeConditionStatement = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            if (item.ReturnType.Equals(typeof(void)))
            {
                codeConditionStatement.TrueStatements.Add(new CodeExpressionStatement(interceptorMethodInvoke));
                codeConditionStatement.FalseStatements.Add(new CodeExpressionStatement(theMethodInvoke));

                statements.Add(codeConditionStatement);
            }
            else
            {
                codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), new CodeCastExpression(item.ReturnType, interceptorMethodInvoke)));
                codeConditionStatement.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), theMethodInvoke));
                statements.Add(codeConditionStatement);
            }
        }

        /// <summary>
        /// Setter counterpart: the interceptor call takes the place of the assignment. Without an
        /// interceptor, the value goes to the base property or indexer, not to m_target.
        /// </summary>
        private void InvokeReplaceMethodInPropertySet(MethodInfo item, CodeMemberProperty property, List<MethodInfo> listReplace, CodeMemberField methodContextField, CodeStatementCollection statements)
        {
            if (methodContextField == null) return;

            var subMethodInfo = listReplace[0];
            // invoke interceptor's method
            var interceptorMethodInvoke = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), subMethodInfo.Name);
            interceptorMethodInvoke.Parameters.Add(new CodeVariableReferenceExpression(methodContextField.Name));

            CodeConditionStatement codeConditionStatement = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            codeConditionStatement.TrueStatements.Add(new CodeExpressionStatement(interceptorMethodInvoke));

            codeConditionStatement.FalseStatements.Add(new CodeAssignStatement(PropertyReference(new CodeBaseReferenceExpression(), property), new CodePropertySetValueReferenceExpression()));
            statements.Add(codeConditionStatement);
        }

        /// <summary>
        /// Getter counterpart: result comes from the cast interceptor call, or from the base
        /// property or indexer when no interceptor is set.
        /// </summary>
        private void InvokeReplaceMethodInPropertyGet(MethodInfo item, CodeMemberProperty property, List<MethodInfo> listReplace, CodeMemberField methodContextField, CodeStatementCollection statements)
        {
            if (methodContextField == null) return;

            var subMethodInfo = listReplace[0];
            // invoke interceptor's method
            var interceptorMethodInvoke = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), subMethodInfo.Name);
            interceptorMethodInvoke.Parameters.Add(new CodeVariableReferenceExpression(methodContextField.Name));

            CodeConditionStatement codeConditionStatement = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), new CodeCastExpression(item.ReturnType, interceptorMethodInvoke)));

            codeConditionStatement.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), PropertyReference(new CodeBaseReferenceExpression(), property)));
            statements.Add(codeConditionStatement);
        }

        /// <summary>
        /// Emits if (m_target != null) a call on m_target, else the same call on base. m_target is
        /// null when the proxy was built without a target and while the base constructor runs
        /// virtual members, so the base implementation serves both cases.
        /// </summary>
        private void InvokeTargetMethod(MethodInfo item, ParameterInfo[] itemParamInfos, CodeStatementCollection statements)
        {
             // invoke original method
            CodeMethodInvokeExpression protectedInvoke = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(this.targetFieldName), item.Name);
            CodeMethodInvokeExpression theMethodInvoke = new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), item.Name);
			foreach (ParameterInfo pi in itemParamInfos)
			{
				var paramExpress = new CodeVariableReferenceExpression(pi.Name);
				CodeExpression param = paramExpress;
				if ((pi.ParameterType.IsByRef && !pi.IsOut) || pi.IsOut)
				{
					var refValue = new CodeDirectionExpression((pi.ParameterType.IsByRef && !pi.IsOut) ? FieldDirection.Ref : FieldDirection.Out, param);
					protectedInvoke.Parameters.Add(refValue);
					theMethodInvoke.Parameters.Add(refValue);
				}
				else
				{
					protectedInvoke.Parameters.Add(param);
					theMethodInvoke.Parameters.Add(param);
				}
			}

            CodeConditionStatement codeConditionStatement = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(this.targetFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            if (item.ReturnType.Equals(typeof(void)))
            {
                codeConditionStatement.TrueStatements.Add(new CodeExpressionStatement(protectedInvoke));
                codeConditionStatement.FalseStatements.Add(new CodeExpressionStatement(theMethodInvoke));
                statements.Add(codeConditionStatement);
            }
            else
            {
                codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), protectedInvoke));
                codeConditionStatement.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), theMethodInvoke));
                statements.Add(codeConditionStatement);
            }
        }
        private void InvokeTargetMethodInPropertySet(CodeMemberProperty property, System.CodeDom.CodeStatementCollection propertyStatements)
        {
            CodeConditionStatement codeConditionStatement = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(this.targetFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            // Assigns value to m_target's property or indexer when a target exists, and otherwise
            // to the inherited one.
            codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(PropertyReference(new CodeVariableReferenceExpression(this.targetFieldName), property), new CodePropertySetValueReferenceExpression()));

            codeConditionStatement.FalseStatements.Add(new CodeAssignStatement(PropertyReference(new CodeBaseReferenceExpression(), property), new CodePropertySetValueReferenceExpression()));
            propertyStatements.Add(codeConditionStatement);
        }

        private void InvokeTargetMethodInPropertyGet(CodeMemberProperty property, System.CodeDom.CodeStatementCollection propertyStatements)
        {
            CodeConditionStatement codeConditionStatement = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(this.targetFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), PropertyReference(new CodeVariableReferenceExpression(this.targetFieldName), property)));

            codeConditionStatement.FalseStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), PropertyReference(new CodeBaseReferenceExpression(), property)));
            propertyStatements.Add(codeConditionStatement);
        }

        /// <summary>
        /// Returns target.Name for an ordinary property and target[p1, p2] for an indexer. The
        /// index arguments reuse the parameter names declared on the generated property, so they
        /// refer to its own index parameters.
        /// </summary>
        private static CodeExpression PropertyReference(CodeExpression target, CodeMemberProperty property)
        {
            if (property.Parameters.Count == 0)
                return new CodePropertyReferenceExpression(target, property.Name);
            var indexer = new CodeIndexerExpression(target);
            foreach (CodeParameterDeclarationExpression parameter in property.Parameters)
                indexer.Indices.Add(new CodeArgumentReferenceExpression(parameter.Name));
            return indexer;
        }

        private void InvokeInterceptorMethod(List<MethodInfo> list, CodeMemberField methodContextField, CodeStatementCollection statements)
        {
            // Each interceptor call gets its own m_interceptor null check and receives the
            // method's context. An empty list emits nothing.
            if (methodContextField == null) return;

            foreach (var beforeMethodInfo in list)
            {               
                var beforeMethodInvoke = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), beforeMethodInfo.Name);
                beforeMethodInvoke.Parameters.Add(new CodeVariableReferenceExpression(methodContextField.Name));

                var condition = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(this.interceptorFieldName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)), new CodeExpressionStatement(beforeMethodInvoke));

                statements.Add(condition);
            }
        }

        private static void ModifyReturnValue(ParameterInfo[] itemParameterInfos, Type returnType, CodeMemberField methodContextField, CodeStatementCollection statements)
        {
            if (methodContextField == null) return;

            // IsByRef is true for both ref and out parameters.
            bool hasOutParameters = itemParameterInfos.Any(pi => pi.ParameterType.IsByRef);
            if (!returnType.Equals(typeof(void)) || hasOutParameters)
            {
                var conditionalStatement = new CodeConditionStatement(new CodeBinaryOperatorExpression
                {
                    Left = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(methodContextField.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)),
                    Operator = CodeBinaryOperatorType.BooleanAnd,
                    Right = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(methodContextField.Name), "IsReturnValueModified"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(true))
                });
                // For a method with a return value, only result is replaced. By-ref arguments are
                // copied back from Parameter only for void methods.
                if (!returnType.Equals(typeof(void)))
                {
                    conditionalStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("result"), new CodeCastExpression(returnType, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(methodContextField.Name), "ReturnValue"))));
                }
                else if (hasOutParameters)
                {
                    for (int i = 0; i < itemParameterInfos.Length; i++)
                    {
                        if (itemParameterInfos[i].ParameterType.IsByRef)
                        {
                            Type type = itemParameterInfos[i].ParameterType.GetElementType();
                            // Values are read from Parameter by position and cast back to the
                            // element type.
                            conditionalStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(itemParameterInfos[i].Name), new CodeCastExpression(type, new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(methodContextField.Name), "Parameter"), new CodePrimitiveExpression(i)))));
                        }
                    }
                }
                statements.Add(conditionalStatement);
            }
        }

        private CodeMemberField AddMethodContext(CodeTypeDeclaration typeDeclaration, CodeConstructor codeCtor, MethodInfo item, int index)
        {
            // The name joins the method's position in methodList with its name; e.g. index 2 and
            // get_Value give m_context2_get_Value, so overloads get separate fields.
            var codeCtxField = new CodeMemberField(typeof(MethodContext), "m_context" + index + "_" + item.Name);
            typeDeclaration.Members.Add(codeCtxField);

            var paramInfos = item.GetParameters();
            CodeArrayCreateExpression codeTypeArrayExp = new CodeArrayCreateExpression(typeof(Type));
            foreach (var pi in paramInfos)
            {
                CodeExpression paramExp = new CodeTypeOfExpression(pi.ParameterType);
                if (pi.ParameterType.IsByRef)
                {
                    // By-ref types cannot be written with typeof in generated C#, so the generated
                    // code builds them from the element type at run time, e.g.
                    // typeof(System.Int32).MakeByRefType().
                    paramExp = new CodeMethodInvokeExpression(new CodeTypeOfExpression(pi.ParameterType.GetElementType()), "MakeByRefType");
                }
                codeTypeArrayExp.Initializers.Add(paramExp);
            }
            // At run time, the constructor looks up the MethodInfo on the declaring type by name
            // and exact parameter types, e.g. mi = typeof(Foo).GetMethod("Run", new Type[] {
            // typeof(int) }).
            codeCtor.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("mi"), new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeTypeOfExpression(item.DeclaringType), "GetMethod"), new CodePrimitiveExpression(item.Name), codeTypeArrayExp)));

            // The constructor's first statement has already assigned m_target, so the context
            // receives the actual target (or null), mi and the proxy itself.
            CodeObjectCreateExpression objectCreate = new CodeObjectCreateExpression(typeof(MethodContext), new CodeArgumentReferenceExpression(this.targetFieldName), new CodeArgumentReferenceExpression("mi"), new CodeThisReferenceExpression());
            
            codeCtor.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(codeCtxField.Name), objectCreate));

            return codeCtxField;
        }
    }
}

// Stand-in for the WPF runtime, which Mono does not have: makes loadable copies of the WPF
// reference assemblies in which every method does nothing and returns its type's default value
// (a collection property a new, empty collection). The module's view models then load and run;
// nothing is drawn.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

public static class Program
{
    /// <summary>
    /// Arguments: the folder of the reference assemblies, the output folder, then the assembly names.
    /// </summary>
    public static void Main(string[] args)
    {
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(args[0]);
        Directory.CreateDirectory(args[1]);
        foreach (var name in args.Skip(2))
        {
            var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(args[0], name + ".dll"), new ReaderParameters { AssemblyResolver = resolver });
            foreach (var attribute in assembly.CustomAttributes.Where(a => a.AttributeType.Name == "ReferenceAssemblyAttribute").ToList())
            {
                assembly.CustomAttributes.Remove(attribute);
            }
            foreach (var method in assembly.Modules.SelectMany(m => m.GetTypes()).SelectMany(t => t.Methods).Where(m => m.HasBody))
            {
                var body = method.Body;
                body.Instructions.Clear();
                body.ExceptionHandlers.Clear();
                body.Variables.Clear();
                var il = body.GetILProcessor();
                var collection = method.IsGetter ? NewCollection(method) : null;
                if (collection != null)
                {
                    il.Emit(OpCodes.Newobj, collection);
                }
                else if (method.ReturnType.MetadataType != MetadataType.Void)
                {
                    var result = new VariableDefinition(method.ReturnType);
                    body.Variables.Add(result);
                    body.InitLocals = true;
                    il.Emit(OpCodes.Ldloc, result);
                }
                il.Emit(OpCodes.Ret);
            }
            assembly.Write(Path.Combine(args[1], name + ".dll"));
        }
    }

    /// <summary>
    /// A property that gives a collection class with a public parameterless constructor gives a
    /// new, empty one (such as the group descriptions of a collection view), so callers can add to it.
    /// </summary>
    private static MethodReference NewCollection(MethodDefinition getter)
    {
        var type = getter.ReturnType.Resolve();
        if (type == null || !type.IsClass || type.IsAbstract || type.IsValueType || !IsCollection(type))
        {
            return null;
        }
        if (!type.Methods.Any(m => m.IsConstructor && !m.IsStatic && m.IsPublic && !m.HasParameters))
        {
            return null;
        }
        var constructor = new MethodReference(".ctor", getter.Module.TypeSystem.Void, getter.ReturnType) { HasThis = true };
        return getter.Module.ImportReference(constructor);
    }

    private static bool IsCollection(TypeDefinition type)
    {
        return type != null && (type.Interfaces.Any(i => i.InterfaceType.FullName == "System.Collections.ICollection") || IsCollection(type.BaseType?.Resolve()));
    }
}

// Stand-in for the parts of the WPF runtime that Mono does not have, PresentationCore and
// PresentationFramework: makes loadable copies of their reference assemblies in which every method
// does nothing and returns its type's default value (a collection property a new, empty
// collection). WindowsBase is Mono's own: the interfaces of WindowsBase that Mono's lacks (such as
// ICollectionViewLiveShaping) are left out of the classes that implement them, so these classes
// load. The module's view models then load and run; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

public static class Program
{
    private static HashSet<string> windowsBase;

    /// <summary>
    /// Arguments: the folder of the reference assemblies, the output folder, then the assembly names.
    /// </summary>
    public static void Main(string[] args)
    {
        var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(args[0]);
        Directory.CreateDirectory(args[1]);
        // Mono keeps its assemblies in lib/mono/4.5 beside the bin folder of the mono command.
        var mono = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator).Select(p => Path.Combine(p, "mono")).First(File.Exists);
        windowsBase = AssemblyDefinition.ReadAssembly(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(mono)), "lib", "mono", "4.5", "WindowsBase.dll"))
            .Modules.SelectMany(m => m.GetTypes()).Select(t => t.FullName).ToHashSet();
        foreach (var name in args.Skip(2))
        {
            var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(args[0], name + ".dll"), new ReaderParameters { AssemblyResolver = resolver });
            foreach (var attribute in assembly.CustomAttributes.Where(a => a.AttributeType.Name == "ReferenceAssemblyAttribute").ToList())
            {
                assembly.CustomAttributes.Remove(attribute);
            }
            foreach (var type in assembly.Modules.SelectMany(m => m.GetTypes()))
            {
                LeaveOut(type.Interfaces, i => MonoLacks(i.InterfaceType));
                foreach (var method in type.Methods)
                {
                    LeaveOut(method.Overrides, o => MonoLacks(o.DeclaringType));
                }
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

    private static void LeaveOut<T>(IList<T> items, Func<T, bool> left)
    {
        foreach (var item in items.Where(left).ToList())
        {
            items.Remove(item);
        }
    }

    /// <summary>
    /// Whether the type is one of WindowsBase that Mono's WindowsBase lacks.
    /// </summary>
    private static bool MonoLacks(TypeReference type)
    {
        var element = type.GetElementType();
        return element.Scope.Name == "WindowsBase" && !windowsBase.Contains(element.FullName);
    }

    private static bool IsCollection(TypeDefinition type)
    {
        return type != null && (type.Interfaces.Any(i => i.InterfaceType.FullName == "System.Collections.ICollection") || IsCollection(type.BaseType?.Resolve()));
    }
}

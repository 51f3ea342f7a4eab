// Stand-in for the WPF runtime, which Mono does not have: makes loadable copies of the WPF
// reference assemblies in which every method does nothing and returns its type's default value.
// The module's view models then load and run; nothing is drawn.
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
                if (method.ReturnType.MetadataType != MetadataType.Void)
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
}

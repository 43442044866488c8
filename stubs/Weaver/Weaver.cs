// Stands in for PurrNet's IL weaver. Run on the game's compiled assembly (Program.dll), it gives
// every method marked [ServerRpc], [ObserversRpc], [TargetRpc] or [Rpc] — instance or static, in
// nested classes too — a first call into the stand-in, which decides where the body runs:
//
//     if (!PurrNet.Modules.RpcWeaving.Route(this or null, methodof(M), new object[] { args })) return default;
//
// The assembly is woven in place, once: a woven assembly carries a marker type and is left as it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace PurrNet.Weaver
{
    public static class Program
    {
        private const string MarkerName = "<PurrNetRpcsWoven>";

        private static readonly HashSet<string> s_RpcAttributes = new HashSet<string>
        {
            "PurrNet.ServerRpcAttribute",
            "PurrNet.ObserversRpcAttribute",
            "PurrNet.TargetRpcAttribute",
            "PurrNet.RpcAttribute",
        };

        /// <summary>weaver ASSEMBLY [REFERENCE_DIR...]</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("weaver: usage: Weaver ASSEMBLY [REFERENCE_DIR...]");
                return 2;
            }
            string path = args[0];
            try
            {
                int woven = Weave(path, args.Skip(1));
                if (woven >= 0)
                    Console.WriteLine($"weaver: {Path.GetFileName(path)}: {woven} RPC methods woven");
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"weaver: error : {path}: {e}");
                return 1;
            }
        }

        /// <summary>The number of methods woven, or -1 when the assembly was woven before.</summary>
        private static int Weave(string path, IEnumerable<string> referenceDirs)
        {
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            foreach (var dir in referenceDirs)
                if (Directory.Exists(dir))
                    resolver.AddSearchDirectory(dir);

            string pdb = Path.ChangeExtension(path, ".pdb");
            bool symbols = File.Exists(pdb);
            var readParameters = new ReaderParameters
            {
                AssemblyResolver = resolver,
                InMemory = true,
                ReadSymbols = symbols,
            };
            using var assembly = AssemblyDefinition.ReadAssembly(path, readParameters);
            var module = assembly.MainModule;
            if (module.Types.Any(t => t.Name == MarkerName && t.Namespace.Length == 0))
                return -1;

            var stubs = module.AssemblyReferences.FirstOrDefault(a => a.Name == "Stubs");
            int count = 0;
            if (stubs != null)
            {
                var route = MakeRouteReference(module, stubs);
                foreach (var type in module.GetTypes().ToList())
                    foreach (var method in type.Methods)
                        if (IsRpc(method) && WeaveMethod(module, method, route))
                            count++;
            }

            module.Types.Add(new TypeDefinition("", MarkerName,
                TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed | TypeAttributes.Class,
                module.TypeSystem.Object));
            assembly.Write(path, new WriterParameters { WriteSymbols = symbols });
            return count;
        }

        private static bool IsRpc(MethodDefinition method) =>
            method.HasBody && method.CustomAttributes.Any(a => s_RpcAttributes.Contains(a.AttributeType.FullName));

        // bool PurrNet.Modules.RpcWeaving::Route(object, RuntimeMethodHandle, object[])
        private static MethodReference MakeRouteReference(ModuleDefinition module, AssemblyNameReference stubs)
        {
            var declaring = new TypeReference("PurrNet.Modules", "RpcWeaving", module, stubs);
            var handle = new TypeReference("System", "RuntimeMethodHandle", module, module.TypeSystem.CoreLibrary, true);
            var route = new MethodReference("Route", module.TypeSystem.Boolean, declaring);
            route.Parameters.Add(new ParameterDefinition(module.TypeSystem.Object));
            route.Parameters.Add(new ParameterDefinition(handle));
            route.Parameters.Add(new ParameterDefinition(new ArrayType(module.TypeSystem.Object)));
            return route;
        }

        private static bool WeaveMethod(ModuleDefinition module, MethodDefinition method, MethodReference route)
        {
            if (method.HasGenericParameters || method.DeclaringType.HasGenericParameters ||
                method.Parameters.Any(p => p.ParameterType.IsByReference))
            {
                Console.WriteLine($"weaver: warning : {method.FullName}: generic or by-reference RPCs are not woven; its body runs where it is called");
                return false;
            }

            var body = method.Body;
            body.SimplifyMacros();
            var il = body.GetILProcessor();
            var first = body.Instructions[0];
            var prologue = new List<Instruction>();
            prologue.Add(method.IsStatic ? il.Create(OpCodes.Ldnull) : il.Create(OpCodes.Ldarg_0));
            prologue.Add(il.Create(OpCodes.Ldtoken, method));
            prologue.Add(il.Create(OpCodes.Ldc_I4, method.Parameters.Count));
            prologue.Add(il.Create(OpCodes.Newarr, module.TypeSystem.Object));
            for (int i = 0; i < method.Parameters.Count; i++)
            {
                var parameter = method.Parameters[i];
                prologue.Add(il.Create(OpCodes.Dup));
                prologue.Add(il.Create(OpCodes.Ldc_I4, i));
                prologue.Add(il.Create(OpCodes.Ldarg, parameter));
                if (parameter.ParameterType.IsValueType || parameter.ParameterType.IsGenericParameter)
                    prologue.Add(il.Create(OpCodes.Box, parameter.ParameterType));
                prologue.Add(il.Create(OpCodes.Stelem_Ref));
            }
            prologue.Add(il.Create(OpCodes.Call, route));
            prologue.Add(il.Create(OpCodes.Brtrue, first));

            // The body runs elsewhere: return the default of the return type.
            var returnType = method.ReturnType;
            if (returnType.MetadataType != MetadataType.Void)
            {
                if (returnType.IsValueType || returnType.IsGenericParameter)
                {
                    var local = new VariableDefinition(returnType);
                    body.Variables.Add(local);
                    body.InitLocals = true;
                    prologue.Add(il.Create(OpCodes.Ldloca, local));
                    prologue.Add(il.Create(OpCodes.Initobj, returnType));
                    prologue.Add(il.Create(OpCodes.Ldloc, local));
                }
                else
                {
                    prologue.Add(il.Create(OpCodes.Ldnull));
                }
            }
            prologue.Add(il.Create(OpCodes.Ret));

            foreach (var instruction in prologue)
                il.InsertBefore(first, instruction);
            body.OptimizeMacros();
            return true;
        }
    }
}

using System;
using System.IO;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace WpfShim
{
    /// <summary>
    /// Usage: WpfShim &lt;input folder&gt; &lt;output folder&gt; &lt;assembly name&gt;...
    /// Copies each named assembly with every &lt;Module&gt; static constructor emptied (the C++/CLI
    /// ones start the native runtime) and the module marked IL-only for any CPU, so its types load
    /// on Linux x64 and Arm64. Methods whose code is native lose that code; nothing here runs them.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: WpfShim <input folder> <output folder> <assembly name>...");
                return 2;
            }
            Directory.CreateDirectory(args[1]);
            DefaultAssemblyResolver resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(args[0]);
            for (int i = 2; i < args.Length; i++)
            {
                string input = Path.Combine(args[0], args[i] + ".dll");
                string output = Path.Combine(args[1], args[i] + ".dll");
                using (ModuleDefinition module = ModuleDefinition.ReadModule(input, new ReaderParameters { AssemblyResolver = resolver }))
                {
                    MethodDefinition cctor = module.GetType("<Module>")?.GetStaticConstructor();
                    if (cctor != null)
                    {
                        cctor.Body = new MethodBody(cctor);
                        cctor.Body.GetILProcessor().Emit(OpCodes.Ret);
                    }
                    module.Attributes = ModuleAttributes.ILOnly;
                    module.Architecture = TargetArchitecture.I386;
                    module.Write(output);
                }
            }
            return 0;
        }
    }
}

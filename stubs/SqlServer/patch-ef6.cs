// SQL Server 替代：构建时修补 System.Data.SQLite.EF6 1.0.115.5，使其能与 System.Data.SQLite 2.0.4 一起工作
// 1. 引用版本改为 2.0.4.0；2. ParseConnectionString(string,bool,bool) 改调 4 参数版本；3. last_rows_affected() 改为 changes()
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

class PatchEf6
{
    static void Main(string[] args)
    {
        var sqlite = AssemblyDefinition.ReadAssembly(args[1]);
        var ef = AssemblyDefinition.ReadAssembly(args[0]);
        var reference = ef.MainModule.AssemblyReferences.First(r => r.Name == "System.Data.SQLite");
        reference.Version = sqlite.Name.Version;
        var parse4 = sqlite.MainModule.GetType("System.Data.SQLite.SQLiteConnection").Methods
            .First(m => m.Name == "ParseConnectionString" && m.Parameters.Count == 4);
        int calls = 0;
        foreach (var type in ef.MainModule.GetTypes())
            foreach (var method in type.Methods.Where(m => m.HasBody))
            {
                var il = method.Body.GetILProcessor();
                foreach (var ins in method.Body.Instructions.ToList())
                {
                    var target = ins.Operand as MethodReference;
                    if ((ins.OpCode == OpCodes.Call || ins.OpCode == OpCodes.Callvirt) && target != null
                        && target.Name == "ParseConnectionString" && target.Parameters.Count == 3)
                    {
                        il.InsertBefore(ins, il.Create(OpCodes.Ldc_I4_0));
                        ins.Operand = ef.MainModule.ImportReference(parse4);
                        calls++;
                    }
                    if (ins.OpCode == OpCodes.Ldstr && ((string)ins.Operand).Contains("last_rows_affected()"))
                        ins.Operand = ((string)ins.Operand).Replace("last_rows_affected()", "changes()");
                }
            }
        ef.Write(args[2]);
        Console.WriteLine("patched " + calls + " call(s)");
    }
}

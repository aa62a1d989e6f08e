using System;

/// <summary>
/// Maps the native type names given on the command line to CLI types, then makes one native string
/// of all the arguments. The module's load step has run by the time Main first touches it.
/// </summary>
internal static unsafe class Program {
    private static void Main(string[] args) {
        foreach (string unoName in args) {
            rtl.OUString name;
            fixed (char* characters = unoName) {
                GlobalFunctions.ConstructOUString(&name, characters, unoName.Length);
            }
            string cliName = GlobalFunctions.MapUnoTypeName(*(_rtl_uString**) &name);
            Type type = GlobalFunctions.LoadCliType(cliName);
            Console.WriteLine("{0} -> {1}: {2}", unoName, cliName, type != null ? type.FullName + " in " + type.Assembly.GetName().Name : "no type found");
            GlobalFunctions.DestroyOUString(&name);
        }

        string joined = string.Join(" ", args);
        rtl.OUString text;
        fixed (char* characters = joined) {
            GlobalFunctions.ConstructOUString(&text, characters, joined.Length);
        }
        int length = (*(_rtl_uString**) &text)->length;
        Console.WriteLine("native string \"{0}\", {1} characters", new string(GlobalFunctions.OUStringData(&text), 0, length), length);
        GlobalFunctions.DestroyOUString(&text);
    }
}

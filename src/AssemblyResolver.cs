using System;
using System.Reflection;

/// <summary>
/// Assembly resolver 
/// </summary>
internal class AssemblyResolver
{
    /// <summary>
    /// AssemblyResolver constructor
    /// </summary>
    public AssemblyResolver()
    { }


    /// <summary>
    /// Assembly resolve is an event setup to assist with resolving
    /// assemblies that are built manually but for the case of the LA
    /// need to be matched with the exe version. Typically people think
    /// this is a VS bug. Just note that this is not necessary with
    /// unmanaged C++.
    /// </summary>
    /// <param name="name">assembly name being resolved</param>
    /// <returns>the loaded assembly</returns>
    public Assembly ResolveEventHandler(object sender, ResolveEventArgs args)
    {
        // Parse the assemble name...
        char[] separators = { ',' };
        // Only the simple name is kept, so version, culture and key are ignored when matching.
        string name = args.Name.Split(separators)[0];

        Assembly[] assemblies;
        assemblies = AppDomain.CurrentDomain.GetAssemblies();
        
        // First see if it is loaded...
        for (int i = 0, len = assemblies.Length; i < len; ++i)
        {
            Assembly assem = assemblies[i];
            string loadedName = assem.GetName().Name;
            // Any loaded assembly with the same name matches, whatever its version. A
            // case-insensitive name match is enough.
            if (0 == String.Compare(name, loadedName, true))
            {
                return assem;
            }
        }
        
        // Null lets the runtime fail the load; this handler never loads anything from disk.
        return null;  // Assembly not found. A use of this is, if the
        // tla700.exe requests an interface that is newer then the loaded
        // support, it should fail and not try to load a dll needs for such
        // a purpose should be put in tla700.exe.config
    }
}

// Stand-in for the comet library's module holder (PokeIn.Internal.ModuleDefiner): a named piece
// of client script that the connect answer hands to the client.
using System;
using System.Text;

namespace PokeIn.Internal
{
    public class ModuleDefiner
    {
        public string ModuleName;
        public StringBuilder Code = new StringBuilder();

        public ModuleDefiner(Type type)
        {
            ModuleName = type.Name;
        }
    }
}

/*
 * Declares an empty class, internal by default, holding no members or state.
 */
namespace VelraTro.Security.Upstream.AlmeVex
{
    class ThisAssembly
    {
    }
}

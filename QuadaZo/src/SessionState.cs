/*
 * Declares the three values a session state can take: Off, Starting and On.
 */
namespace QuadaZo
{
    internal enum SessionState { Off, Starting, On }
}

/*
 * Four-relay card; all its behaviour comes from the shared base.
 */
namespace BrireNex.UsbGCE
{
    public class X440 : GceBase
    {
        public X440() : base("Carte relais X440")
        {
            NumberOfRelay = 4;
        }
    }
}

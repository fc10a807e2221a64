namespace BrireNex.UsbGCE
{
    /// <summary>
    /// Carte X220 2 relais
    /// </summary>
    public class X220 : GceBase
    {
        public X220() : base("Carte Relais X220")
        {
            // Assigned only after the base constructor has finished running.
            NumberOfRelay = 2;
        }
    }
}

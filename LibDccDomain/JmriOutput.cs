/*
 * A decoder output with a name, a label and a maximum current, each starting as "?".
 */
namespace LibDccDomain
{
    public class JmriOutput
    {
        public JmriOutput()
        {
            this.Name = "?";
            this.Label = "?";
            this.MaxCurrent = "?";
        }

        public string Name { get; set; }
        public string Label { get; set; }
        public string MaxCurrent { get; set; }
    }
}

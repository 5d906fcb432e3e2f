/*
 * Holds a doctor's name and exposes it as display text, substituting an empty string when the name
 * is null.
 */
namespace LABMAS
{
    public class Doctor_Refer
    {
        public string DocName { get; set; }

        public string DisplayText => DocName ?? "";
    }
}

/*
 * Lists extra measurement kinds; humidity is the only member.
 */
namespace ValneLor
{
    public enum EvbeDorExtra
    {
        Humidity
    }
}

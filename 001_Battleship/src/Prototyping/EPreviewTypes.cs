/*
 * Kinds of preview, numbered explicitly from Bomb at 0 to Shield at 7.
 */
namespace Battleship.Prototyping
{
    public enum EPreviewTypes
    {
        Bomb = 0,
        Airstrike = 1,
        Mine = 2,
        Sonar = 3,
        Torpedo = 4,
        Salvo = 5,
        SurgicalStrike = 6,
        Shield = 7,
    }
}

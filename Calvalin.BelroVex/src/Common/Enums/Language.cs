/*
 * Languages numbered by declaration order from English as 0; inserting or reordering members
 * shifts later values and changes what any stored number means.
 */
namespace Calvalin.BelroVex.Common.Enums
{
    public enum Language
    {
        English,
        Deutsch,
        Greek,
        Chinese,
        Japanese,
        Korean,
        Spanish,
        French,
        Russian,
        Ukrainian,
        Italian,
        Portuguese,
        Arabic,
        Persian,
        Thai,
        Indonesian,
        Malaysian,
        Turkish,
        Polish,
        Romanian,
        Hindi,
        Urdu,
        Vietnamese,
        Danish,
        Serbian
    }
}

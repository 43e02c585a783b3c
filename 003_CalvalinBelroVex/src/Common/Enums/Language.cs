namespace Calvalin.BelroVex.Common.Enums
{
    /// <summary>
    /// Interface languages; the ordinal values shift if members are inserted, so add new ones at
    /// the end.
    /// </summary>
    public enum Language
    {
        English,
        German,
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
        Malay,
        Turkish,
        Polish,
        Romanian,
        Hindi,
        Urdu,
        Vietnamese
    }
}

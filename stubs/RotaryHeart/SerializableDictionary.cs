// Stand-in for RotaryHeart's SerializableDictionary Unity asset (RotaryHeart.Lib.SerializableDictionary). The program
// imports the namespace and calls nothing of it.
namespace RotaryHeart.Lib.SerializableDictionary
{
    internal class SerializableDictionaryBase { }
}

/*
 * Pairs a font's file name with its CFSpecs_2 specs.
 */
namespace Race_Hub_Scripts.Services.IXNENOR
{
    public class customFont
    {
        public string fileName;
        public CFSpecs_2 specs;
    }
}

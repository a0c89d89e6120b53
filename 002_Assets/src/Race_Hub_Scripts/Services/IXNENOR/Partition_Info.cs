/*
 * Pairs a partition's two info sections with an OK flag. Both sections start as new, empty
 * instances.
 */
namespace Race_Hub_Scripts.Services.IXNENOR
{
    internal class Partition_Info
    {
        public bool OK;
        public Partition_Info_Sect_1 Sect_1 = new Partition_Info_Sect_1();
        public Partition_Info_Sect_2 Sect_2 = new Partition_Info_Sect_2();
    }
}

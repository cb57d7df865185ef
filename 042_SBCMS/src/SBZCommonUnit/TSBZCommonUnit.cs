/*
 * Declares allocator callbacks and tree-description records. tree_desc_s pairs a dynamic code
 * table and its highest used code with a static_tree_desc_s that holds a fixed table, extra-bit
 * counts, a base, an element count and a maximum length.
 */
namespace SBZCommonUnit
{
    internal delegate void voidpf();

    public delegate byte[] TAlloc(byte[] AppData, int Items, int Size);
    public delegate void TFree(byte[] AppData, byte[] Block);

    public struct static_tree_desc_s 
    {
        public ct_data_s[] static_tree;
        public int[] extra_bits;
        public int extra_base;
        public int elems;
        public int max_length;
    }
    public struct tree_desc_s 
    {
        public ct_data_s[] dyn_tree;
        public int max_code;
        public static_tree_desc_s stat_desc;
    }
    public struct ptr_table_s 
    {
        public int org_ptr;
        public int new_ptr;
    }
}

namespace SBHashFunction {

public partial class TElHashFunction {
    /// <summary>
    /// Hashes the whole buffer (null: nothing).
    /// </summary>
    public void Update(byte[] Buffer) {
        Update(Buffer, 0, Buffer == null ? 0 : Buffer.Length);
    }
}

}

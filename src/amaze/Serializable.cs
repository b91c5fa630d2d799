namespace com.renvavo.amaze
{
    /// <summary>
    /// An object the storage layer keeps as bytes: readObject must accept what writeObject
    /// produced.
    /// </summary>
    public abstract class Serializable
    {
        public abstract byte[] writeObject();

        public abstract void readObject(byte[] o);
    }
}

namespace RalteNex
{
    /// <summary>
    /// An object kept alive by a reference count: each Retain must be balanced by one Release.
    /// </summary>
    public interface IRefCountObject
    {
        IRefCountObject Retain();
        void Release();
    }
}

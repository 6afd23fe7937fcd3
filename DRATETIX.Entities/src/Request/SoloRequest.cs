namespace DRATETIX.Entities.Request
{
    /// <summary>
    /// A request that carries one value.
    /// </summary>
    public class SoloRequest<T>
    {
        public T RequestData { get; set; }
    }
}

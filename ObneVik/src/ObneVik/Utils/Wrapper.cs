namespace ObneVik.Utils
{
    /// <summary>
    /// A reference to a value that the holder may replace later (e.g. the control that gets the
    /// focus back), shared by the objects that were given the wrapper.
    /// </summary>
    public class Wrapper<T>
    {
        public Wrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}

namespace MktProApi.Models
{
    /// <summary>
    /// Body of an API answer that carries only a message, such as an error.
    /// </summary>
    public class ApiResponse<T>
    {
        public T Message { get; set; }

        public ApiResponse(T message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Body of an API answer that carries a message and its data.
    /// </summary>
    public class ApiResponse<T1, T2>
    {
        public T1 Message { get; set; }
        public T2 Data { get; set; }

        public ApiResponse(T1 message, T2 data)
        {
            Message = message;
            Data = data;
        }
    }
}

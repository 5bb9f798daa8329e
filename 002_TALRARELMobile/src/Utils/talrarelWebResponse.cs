using System.Net;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Outcome of one web call. IsSuccess starts as true; each failure path of the services sets
    /// it to false.
    /// </summary>
    public class talrarelWebResponse<T>
    {
        public talrarelWebResponse()
        {
            IsSuccess = true;
        }

        public T Response { get; set; }

        public bool IsSuccess { get; set; }

        public string ErrorMessage { get; set; }

        public string RawResponse { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}

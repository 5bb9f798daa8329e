using System.Net;

namespace TALRAREL.Mobile.Utils
{
    /// <summary>
    /// Outcome of one web call. IsSuccess starts as true and follows the status code when one is
    /// stored (2xx only); each failure path of the services sets it to false, and the services set
    /// it back to true where a reply counts as success whatever its status.
    /// </summary>
    public class talrarelWebResponse<T>
    {
        private HttpStatusCode statusCode;

        public talrarelWebResponse()
        {
            IsSuccess = true;
        }

        public T Response { get; set; }

        public bool IsSuccess { get; set; }

        public string ErrorMessage { get; set; }

        public string RawResponse { get; set; }

        public HttpStatusCode StatusCode
        {
            get { return statusCode; }
            set
            {
                statusCode = value;
                IsSuccess = (int)value >= 200 && (int)value <= 299;
            }
        }
    }
}

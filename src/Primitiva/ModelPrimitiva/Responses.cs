/*
 * Response shapes: a wrapper for any collection, the error body with its code and message, and
 * a header that carries the primitive, transaction id, expiry and paging.
 */
namespace Primitiva.ModelPrimitiva
{
    public class CollectionResult
    {
        public object Collection { get; set; }
    }

    public class ErrorResult
    {
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    [System.Serializable]
    public class Header
    {
        public string primitive { get; set; }
        public string transactionId { get; set; }
        public int expirationMilliseconds { get; set; }
        public int pageSize { get; set; }
        public int page { get; set; }
    }
}

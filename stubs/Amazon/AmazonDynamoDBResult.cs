// Stand-in for the result types that the Unity edition of the AWS SDK hands to DynamoDB callbacks.
using System;

namespace Amazon.DynamoDBv2
{
    // Outcome of a callback-form call: Exception is null when the call succeeded.
    public class AmazonDynamoDBResult
    {
        public AmazonDynamoDBResult(Exception exception) { Exception = exception; }

        public Exception Exception { get; }
    }

    // Outcome of a callback-form load: Result is the loaded object, or null (default) when no item has that key.
    public class AmazonDynamoDBResult<T> : AmazonDynamoDBResult
    {
        public AmazonDynamoDBResult(T result, Exception exception) : base(exception) { Result = result; }

        public T Result { get; }
    }
}

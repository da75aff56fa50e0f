// Stand-in for Cognito identity-pool credentials (AWS sign-in service): signs in locally with fixed credentials for the local DynamoDB server.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    // The real sign-in asks Cognito for temporary keys of the identity pool. The local DynamoDB server (dynalite)
    // checks no signature, so this hands out one fixed, clearly fake key pair instead. It is for the local server
    // only and opens nothing on AWS itself.
    public class CognitoAWSCredentials : AWSCredentials
    {
        public const string LocalAccessKeyId = "LOCAL-DYNAMODB-ONLY";
        public const string LocalSecretKey = "local-dynamodb-server-dummy-secret";

        readonly ImmutableCredentials m_Credentials = new ImmutableCredentials(LocalAccessKeyId, LocalSecretKey, null);

        // The pool and its region only matter to the real sign-in; the local key pair is the same for every pool.
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }

        public override ImmutableCredentials GetCredentials() => m_Credentials;
    }
}

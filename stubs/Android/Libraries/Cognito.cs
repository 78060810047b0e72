// Stand-in for Amazon Cognito's credentials (a sign-in service): the pool's unauthenticated identity, here
// anonymous credentials, so the AWS SDK sends its calls unsigned.
using Amazon;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AnonymousAWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) { }
    }
}

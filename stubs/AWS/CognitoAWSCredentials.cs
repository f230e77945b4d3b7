// Stand-in for the AWS SDK's Cognito identity credentials (Amazon.CognitoIdentity): instead of
// asking an identity pool for temporary keys, it hands over the key pair configured in the
// environment (AWS_ACCESS_KEY_ID, AWS_SECRET_ACCESS_KEY).
using System;
using Amazon;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : AWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
            IdentityPoolId = identityPoolId;
            Region = region;
        }

        public string IdentityPoolId { get; }

        public RegionEndpoint Region { get; }

        public override ImmutableCredentials GetCredentials()
        {
            return new ImmutableCredentials(
                Environment.GetEnvironmentVariable("AWS_ACCESS_KEY_ID"),
                Environment.GetEnvironmentVariable("AWS_SECRET_ACCESS_KEY"),
                null);
        }
    }
}

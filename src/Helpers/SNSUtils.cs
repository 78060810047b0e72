/*
 * Registers the device's push token with Amazon SNS and saves the resulting endpoint ARN in the
 * default shared preferences. The credentials and the SNS client are built lazily on first use and
 * cached in static fields, so later registrations reuse them. Credentials come from a Cognito
 * identity pool in EU West 1, while the client calls SNS in SA East 1.
 */
using System;
using System.Threading.Tasks;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Android.App;
using Android.Content;
using Android.Preferences;

namespace RaltaTor.Helpers
{
    public class SNSUtils
    {
        static AWSCredentials _credentials;
        private static IAmazonSimpleNotificationService _snsClient;

        private static AWSCredentials Credentials
        {
            get
            {
                if (_credentials == null)
                {
                    // The aws_key string resource is passed as the Cognito identity pool id.
                    _credentials = new CognitoAWSCredentials(
                    Application.Context.GetString(Resource.String.aws_key),
                    Amazon.RegionEndpoint.EUWest1
                    );
                }

                return _credentials;
            }
        }

        private static IAmazonSimpleNotificationService SnsClient
        {
            get
            {
                if (_snsClient == null)
                {
                    _snsClient = new AmazonSimpleNotificationServiceClient(
                        Credentials,
                        Amazon.RegionEndpoint.SAEast1         // SNS Region
                    );
                }
                return _snsClient;
            }
        }

        public async static Task RegisterDevice(Android.App.Application application, string registrationId)
        {
            // This links the registration token to the platform application ARN read from
            // resources. The stored value is the returned EndpointArn, not the token.
            var response = await SnsClient.CreatePlatformEndpointAsync(new CreatePlatformEndpointRequest
            {
                Token = registrationId,
                PlatformApplicationArn = Application.Context.GetString(Resource.String.SNSPlatformApplicationArn)
            });

            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(application);
            ISharedPreferencesEditor editor = preferences.Edit();
            editor.PutString("push_notification_token", response.EndpointArn);
            // Commit writes synchronously, so the ARN is saved before the task completes.
            editor.Commit();

        }

        public enum Platform
        {
            Android,        //0
            IOS,            //1
            WindowsPhone    //2
        }
    }
}

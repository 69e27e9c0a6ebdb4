/*
 * Checks the Authentication singleton directly, without the example site. The first test runs a
 * local HttpListener on port 18099 as the CAS 1.0 validation server that GetAuthenticationToken is
 * expected to reach, and checks which of its answers yield a token. The second test checks that an
 * unknown temp credential gives no token and a user ID of -1.
 */
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace VALRELIO.Services.Identification.Client.Tests
{
    /// <summary>
    /// 库 API：CAS 1.0 的验证回答、未知的临时凭证
    /// </summary>
    public class AuthenticationTests
    {
        [Fact]
        public void Cas1AnswersYesWithTheUserOrNo()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:18099/");
            listener.Start();
            // The loop runs on a pool thread, and GetContext blocks until a request arrives. Once
            // listener.Close runs in finally, IsListening turns false and the loop ends.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    string ticket = context.Request.QueryString["ticket"];
                    // There are three answers: "yes\nalice\n" for ST-a+b, an empty body for
                    // ST-empty and "no\n" for anything else. The + in ST-a+b only matches if the
                    // client escaped it, because QueryString decodes a bare + to a space.
                    byte[] answer = Encoding.UTF8.GetBytes(ticket == "ST-a+b" ? "yes\nalice\n" : ticket == "ST-empty" ? "" : "no\n");
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var token = Authentication.Instance.GetAuthenticationToken("ST-a+b", "http://127.0.0.1/app");
                Assert.Equal("alice", token.UserCode);
                // The token records which protocol validated it.
                Assert.Equal("CAS 1.0", token.ServerType);
                // The "no\n" answer and the empty body must both give null rather than a token
                // with no user.
                Assert.Null(Authentication.Instance.GetAuthenticationToken("bad", "http://127.0.0.1/app"));
                Assert.Null(Authentication.Instance.GetAuthenticationToken("ST-empty", "http://127.0.0.1/app"));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void UnknownTempCredentialGivesNoUser()
        {
            Assert.Null(Authentication.Instance.GetTokenByTempCredential("unknown"));
            // An unknown credential gives -1 as the user ID, not an exception.
            Assert.Equal(-1, Authentication.Instance.GetUserIDByTempCredential("unknown"));
        }
    }
}

using BackendStandIn;
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Models.Api;
using IXLANO.Models.Dashboard;
using IXLANO.Models.Feedback;
using IXLANO.Models.Login;
using IXLANO.Models.ResendEmail;
using IXLANO.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// The REST client against the backend stand-in (stubs/BackendServer), started in-process on a
    /// free port on 127.0.0.1 with its own data folder; the settings' server addresses point at it.
    /// </summary>
    public class ApiTests : IDisposable
    {
        /// <summary>
        /// The settings that hold server addresses. Saving, restoring and pointSettingsAt all go
        /// over exactly these keys, so an endpoint setting missing here would still reach its
        /// default host.
        /// </summary>
        static readonly string[] urlKeys = { "login", "resendVerfication", "forgotPassword", "category", "game", "feedback", "analytics" };
        /// <summary>
        /// Field initializers run before the constructor body, so these are the values from before
        /// pointSettingsAt rewrites them. Dispose puts them back because Settings.Default is shared
        /// by every test.
        /// </summary>
        readonly Dictionary<string, object> savedUrls = urlKeys.ToDictionary(k => k, k => Settings.Default[k]);
        /// <summary>
        /// A GUID-named folder keeps one test's accounts, outbox and feedback files apart from
        /// another's.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "ixlano-api-" + Guid.NewGuid().ToString("N"));
        readonly BackendServer server;

        public ApiTests()
        {
            Directory.CreateDirectory(folder);
            // The app's log goes inside the test folder, so it is deleted with it.
            Log.setLogFile(Path.Combine(folder, Log.folderName));
            // A copy from the build output; the version test rewrites this copy, not the original.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "games.json"), Path.Combine(folder, "games.json"));
            // Ann has a verification date and Bob has null, which is what the login and resend
            // tests tell apart.
            File.WriteAllText(Path.Combine(folder, "accounts.json"), @"[
              {""id"": 7, ""role_id"": 2, ""name"": ""Ann"", ""email"": ""ann@example.com"", ""password"": ""secret1"", ""email_verified_at"": ""2024-03-01T08:00:00Z"",
               ""profilePic"": """", ""status"": 1, ""created_at"": ""2024-03-01T08:00:00Z"", ""updated_at"": ""2024-03-01T08:00:00Z""},
              {""id"": 8, ""role_id"": 2, ""name"": ""Bob"", ""email"": ""bob@example.com"", ""password"": ""secret2"", ""email_verified_at"": null,
               ""profilePic"": """", ""status"": 1, ""created_at"": ""2024-03-02T08:00:00Z"", ""updated_at"": ""2024-03-02T08:00:00Z""}]");
            int port = freePort();
            // The server serves and stores everything under this folder.
            server = new BackendServer(port, folder).Start();
            pointSettingsAt($"http://127.0.0.1:{port}");
        }

        public void Dispose()
        {
            // The server is stopped before the folder it reads and writes is deleted.
            server.Dispose();
            foreach (var saved in savedUrls) Settings.Default[saved.Key] = saved.Value;
            Log.setLogFile("");
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port. Stopping the listener releases the
        /// port so the server can take it, or so that nothing listens there in the server-down
        /// test.
        /// </summary>
        static int freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The default addresses with the test server's origin in place of theirs.</summary>
        static void pointSettingsAt(string origin)
        {
            foreach (string key in urlKeys)
                Settings.Default[key] = origin + new Uri((string)Settings.Default[key]).AbsolutePath;
        }

        [Fact]
        public void LoginGivesTheUserAndRefusesAWrongPasswordAndAnUnverifiedAccount()
        {
            ResponseReturn good = new API().sendRequest(Settings.Default.login, new LoginApiModel { email = "ann@example.com", password = "secret1", isNew = 1 }, true);
            Assert.Equal((int)ResponseCode.success, good.code);
            UserDetailModel user = JsonSerializer.Deserialize<UserDetailModel>(good.data);
            Assert.Equal(7, user.id);
            Assert.Equal("ann@example.com", user.email);
            // ToUniversalTime makes the comparison independent of the machine's time zone.
            Assert.Equal(new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc), user.emailVerifiedAt.ToUniversalTime());
            Assert.False(string.IsNullOrEmpty(user.token));

            ResponseReturn wrong = new API().sendRequest(Settings.Default.login, new LoginApiModel { email = "ann@example.com", password = "nope", isNew = 1 }, true);
            // A wrong password gives a message but no user data.
            Assert.Equal((int)ResponseCode.notAuthorizedCode, wrong.code);
            Assert.NotNull(wrong.msg);
            Assert.Null(wrong.data);

            ResponseReturn unverified = new API().sendRequest(Settings.Default.login, new LoginApiModel { email = "bob@example.com", password = "secret2", isNew = 1 }, true);
            // Bob's password is right, so only his missing verification date refuses him.
            Assert.Equal((int)ResponseCode.accountNotVerifiedCode, unverified.code);
        }

        [Fact]
        public void LoginEmailCheckTakesLongerDomainLabels()
        {
            // As LoginViewModel checks the address before it sends the request.
            Assert.True(new CommonFunctions().checkEmailFormate("ann@mail.example.info"));
            Assert.False(new CommonFunctions().checkEmailFormate("ann@example"));
        }

        [Fact]
        public void ResendVerificationSucceedsForAnUnverifiedAccountOnly()
        {
            Assert.Equal((int)ResponseCode.success, new API().sendRequest(Settings.Default.resendVerfication, new ResendEmailApiModel { email = "bob@example.com" }, true).code);
            // The server records each sent mail in outbox.log as its kind and the address,
            // separated by a tab.
            Assert.Contains("verification\tbob@example.com", File.ReadAllText(Path.Combine(folder, "outbox.log")));

            ResponseReturn verified = new API().sendRequest(Settings.Default.resendVerfication, new ResendEmailApiModel { email = "ann@example.com" }, true);
            // Ann is already verified, so a resend is refused with a message.
            Assert.NotEqual((int)ResponseCode.success, verified.code);
            Assert.False(string.IsNullOrEmpty(verified.msg));
        }

        [Fact]
        public void ForgotPasswordSucceedsForAKnownAddressAndNotForAnUnknownOne()
        {
            Assert.Equal((int)ResponseCode.success, new API().sendRequest(Settings.Default.forgotPassword, new ResendEmailApiModel { email = "ann@example.com" }, true).code);

            ResponseReturn unknown = new API().sendRequest(Settings.Default.forgotPassword, new ResendEmailApiModel { email = "nobody@example.com" }, true);
            Assert.NotEqual((int)ResponseCode.success, unknown.code);
            Assert.False(string.IsNullOrEmpty(unknown.msg));
        }

        [Fact]
        public void CategoriesAreTheAppsFilterCategories()
        {
            ResponseReturn response = new API().sendRequest(Settings.Default.category);
            // Assert.Equal on the two sequences also checks that the server keeps the app's
            // category order.
            Assert.Equal(200, response.code);
            var categories = JsonSerializer.Deserialize<ObservableCollection<CategoryItemModel>>(response.data);
            Assert.Equal(Constant.categoryList.Select(c => (c.id, c.name)), categories.Select(c => (c.id, c.name)));
        }

        [Fact]
        public void GamesAreTheKnownGamesAndANewerAppVersionIsOffered()
        {
            ResponseReturn response = new API().sendRequest(Settings.Default.game);
            Assert.Equal(200, response.code);
            List<GameItemModel> games = JsonSerializer.Deserialize<List<GameItemModel>>(response.data);
            // The truck simulators have no effects and no connection in the app.
            Assert.Equal(Enum.GetValues(typeof(GameList)).Cast<GameList>().Except(new[] { GameList.EURO_TRUCK_SIMULATOR_2, GameList.AMERICAN_TRUCK_SIMULATOR }).Cast<int>().OrderBy(i => i), games.Select(g => g.id).OrderBy(i => i));
            // The dashboard's filter needs every game in at least one of its categories.
            Assert.All(games, g => Assert.NotEmpty(g.categoryId.Intersect(Constant.categoryList.Select(c => c.id))));

            // DashboardViewModel.checkForGreaterVersion: offer the update when the running version
            // is lower than app_version with everything but digits and dots stripped.
            Version running = Version.Parse(typeof(API).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
            // Strips every character except digits and dots before comparing. Example: a running
            // version of 2.1.0 against "v3.0.0-beta" compares with 3.0.0, and
            // 2.1.0.CompareTo(3.0.0) < 0 gives true.
            Func<ResponseReturn, bool> newer = r => running.CompareTo(Version.Parse(Regex.Replace(JsonSerializer.Deserialize<ApiVersionModel>(r.appversion).appVersion, "[^0-9.]", ""))) < 0;
            // The shipped games.json must not offer an update to the build under test.
            Assert.False(newer(response));

            // Comments in games.json are skipped when it is parsed, and the file is written back
            // without them.
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "games.json")), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            data["appversion"]["app_version"] = $"v{running.Major + 1}.0.0-beta";
            File.WriteAllText(Path.Combine(folder, "games.json"), data.ToJsonString());
            // No restart happens between the rewrite and this request, so the server must read
            // games.json again for each request.
            Assert.True(newer(new API().sendRequest(Settings.Default.game)));
        }

        [Fact]
        public void FeedbackIsStoredAndOneWithAMissingAnswerIsRefused()
        {
            var feedback = new FeedbackApiModel
            {
                name = "Ann", email = "ann@example.com", product_id = "P-1", product_version = "1.0.0",
                answer_one = "5", answer_two = "4", answer_three = "3", answer_four = "2", answer_five = "1",
                answer_six = "yes", answer_seven = "no", answer_eight = "", answer_nine = "fine", answer_ten = "more games"
            };
            // answer_eight is an empty string here and is still accepted; only a null answer is
            // refused below.
            Assert.Equal((int)APICodes.OK, new API().sendRequest(Settings.Default.feedback, feedback, true).code);
            // Assert.Single also checks that the server wrote exactly one file for one feedback.
            string stored = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(folder, "feedback"))));
            Assert.Equal("more games", JsonSerializer.Deserialize<FeedbackApiModel>(stored).answer_ten);

            feedback.answer_ten = null;
            ResponseReturn refused = new API().sendRequest(Settings.Default.feedback, feedback, true);
            // The refusal must name the missing field, and the following check shows that nothing
            // was stored for it.
            Assert.Equal((int)APICodes.UNPROCESSABLE_ENTITIES, refused.code);
            Assert.Contains("answer_ten", refused.msg);
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "feedback")));
        }

        [Fact]
        public async Task FailedRollbackDownloadReachesItsCaller()
        {
            // SettingViewModel.rollbackUpdateClicked builds and runs the rollback batch after this
            // download; a version whose installer the server does not have must stop it there.
            // Its constructor needs WPF, so the view model is made without it.
            var settings = (SettingViewModel)FormatterServices.GetUninitializedObject(typeof(SettingViewModel));
            // The view model was made without running its constructor, so all its fields hold
            // default values; this private method must work without them.
            var download = typeof(SettingViewModel).GetMethod("DownloadFileAsync", BindingFlags.NonPublic | BindingFlags.Instance);
            // The same origin as the other addresses, with a path to an installer the test folder
            // does not contain, so the server answers 404.
            string url = new Uri(new Uri(Settings.Default.login), "/dl/IXLANO_Setup.zip").AbsoluteUri;
            // ThrowsAnyAsync accepts any exception type. The 404 must reach the test, either
            // through the returned task or thrown from Invoke, instead of the download being taken
            // as finished.
            Exception failure = await Assert.ThrowsAnyAsync<Exception>(() => (Task)download.Invoke(settings, new object[] { url, Path.Combine(folder, "IXLANO_Setup.Zip") }));
            Assert.Contains("404", failure.Message);
        }

        [Fact]
        public async Task AnalyticsEventIsRecorded()
        {
            await new API().googleAds("LogOut");
            // One JSON object per line per event; Assert.Single checks that the single call logged
            // exactly one event.
            JsonNode line = JsonNode.Parse(Assert.Single(File.ReadAllLines(Path.Combine(folder, "analytics.log"))));
            Assert.Equal("LogOut", (string)line["name"]);
            Assert.Equal(Settings.Default.UserId.ToString(), (string)line["clientID"]);
        }

        [Fact]
        public async Task ServerDownGivesNullAndAnalyticsStillEnds()
        {
            // A freshly freed port has no listener, so every request is refused at once. Dispose
            // still restores the saved addresses afterwards.
            pointSettingsAt($"http://127.0.0.1:{freePort()}");
            var watch = Stopwatch.StartNew();
            // A failed connection gives a null result instead of an exception.
            Assert.Null(new API().sendRequest(Settings.Default.login, new LoginApiModel { email = "ann@example.com", password = "secret1", isNew = 1 }, true));
            Assert.Null(new API().sendRequest(Settings.Default.game));
            await new API().googleAds("LogOut");
            // A refused connection must fail fast; five seconds allows for the refusals but not
            // for waiting out a request timeout.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5), watch.Elapsed.ToString());
        }
    }
}

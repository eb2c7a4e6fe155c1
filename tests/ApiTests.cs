using System.Threading.Tasks;
using MeetingRoomClientModel;
using MeetingRoomClientModel.ViewModels;
using Xunit;

namespace MeetingRoomClient.Tests {
	public class ApiTests {
		[Fact]
		public async Task CheckVersionComparesWithTheServersMinimum() {
			using (new StandIn("1.0.0.0")) Assert.True(await API.CheckVersion());
			using (new StandIn("999.0.0.0")) Assert.False(await API.CheckVersion());
			// With nothing listening, CheckVersion is expected to give false, and the await must
			// not throw.
			StandIn.PointAtNoServer();
			Assert.False(await API.CheckVersion());
		}

		[Fact]
		public async Task RegisteredStreamGetsACodeAndKey() {
			using (new StandIn()) {
				var code = await API.RetrieveCode(await API.Register());
				Assert.Matches("^[0-9]{9}$", code.AccessCode);
				Assert.Equal(64, code.AccessKey.Length);
			}
		}

		[Fact]
		public async Task UnknownStreamGetsTheErrorCode() {
			using (new StandIn()) Assert.Equal("ERR_XSTRM", (await API.RetrieveCode(12345)).AccessCode);
		}

		[Fact]
		public async Task HeartBeatCountsAnOpenWatch() {
			using (var server = new StandIn()) {
				var id = await API.Register();
				var code = (await API.RetrieveCode(id)).AccessCode;
				Assert.Equal(0, await API.HeartBeat(id));
				_ = server.Watch(code);
				Wait.For(() => API.HeartBeat(id).Result == 1);
			}
		}

		[Fact]
		public async Task HeartBeatKeepsTheShownCountWhenNoServerAnswers() {
			// The shown count is set to 3 first, so the test tells a failed heartbeat that keeps
			// the window's count apart from one that returns 0.
			VMs.ControlWindowVM = new VM_ControlWindow { NumViewers = 3 };
			StandIn.PointAtNoServer();
			Assert.Equal(3, await API.HeartBeat(1));
		}
	}
}

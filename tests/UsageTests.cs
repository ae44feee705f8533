/*
 * Each test opens a DeviceSession, sends key, tap or text commands, and checks the printed screen,
 * the video line and files in the data folder. The screen marks the focused tab or row with
 * asterisks, shows image names in parentheses or square brackets and shows entries and sliders in
 * angle brackets. Expectations are exact substrings, newlines included. All tests belong to the
 * "device" collection, so xUnit runs them one after another, never in parallel.
 */
using System.IO;
using Xunit;

namespace Gestures.Tests
{
    /// <summary>
    /// What a user does, each in one short test: MainActivity on the stand-in device, with the
    /// stand-in servers, driven by the device's input and read from its screen and the app's files.
    /// </summary>
    [Collection("device")]
    public class UsageTests
    {
        /// <summary>
        /// "FAVORITE" plus two spaces is 10 characters, so Substring(10) gives the rest of the row
        /// to follow a focused *FAVORITE*.
        /// </summary>
        const string Tabs = "FAVORITE  Series  Sport  Live  Movie  Radio";
        /// <summary>
        /// Played media show as this prefix plus the URL-escaped file name, for example
        /// Video%202.mp4.
        /// </summary>
        const string Videos = "http://videos.example/video/";

        [Fact]
        public void StartShowsTheRefusedLicenceWithTheMacAndTheDemoTabs()
        {
            using var d = new DeviceSession();
            Assert.Contains("Limited test period finished", d.Screen);
            // The leading \n makes the device address start its own line.
            Assert.Contains("\n02:00:00:00:00:01", d.Screen);
            Assert.Contains("*FAVORITE*  Series  Sport  Live  Movie  Radio\n*FAVORITE*  (star.png)\n", d.Screen);
        }

        [Fact]
        public void ArrowsMoveBetweenTabsAndRowsWrappingAndChannelKeysPage()
        {
            using var d = new DeviceSession();
            // DpadRight moves the tab focus right and focuses that tab's first row.
            Assert.Contains("FAVORITE  *Series*  Sport  Live  Movie  Radio\n*Series 1*\nSeries 2\n", d.Send("DpadRight"));
            Assert.Contains("*FAVORITE*  Series", d.Send("DpadLeft"));
            Assert.Contains("*Live*  Movie  Radio\n*Live 1*\nLive 2\n", d.Send("DpadRight", "DpadRight", "DpadRight"));
            Assert.Contains("\nLive 1\n*Live 2*\n", d.Send("DpadDown"));
            // With two rows, a second DpadDown wraps from Live 2 to Live 1, and DpadUp wraps back
            // to Live 2.
            Assert.Contains("\n*Live 1*\nLive 2\n", d.Send("DpadDown"));
            Assert.Contains("\nLive 1\n*Live 2*\n", d.Send("DpadUp"));
            // Channel keys page: with only two rows, ChannelDown leaves Live 2 focused and
            // ChannelUp goes to Live 1.
            Assert.Contains("\nLive 1\n*Live 2*\n", d.Send("ChannelDown"));
            Assert.Contains("\n*Live 1*\nLive 2\n", d.Send("ChannelUp"));
        }

        [Fact]
        public void EnterPlaysThenGoesFullScreenWhereUpAndDownZapAndBackLeaves()
        {
            using var d = new DeviceSession();
            d.Send("DpadRight", "Enter");
            Assert.Equal(Videos + "Video%202.mp4 playing", d.Video);
            // In the list the first Enter plays; the second Enter goes full screen.
            d.Send("Enter");
            Assert.Contains("fullscreen-video: yes", d.Screen);
            Assert.Contains("[SUBT]  [pause.png]  [LANG]", d.Screen);
            // In full screen DpadDown zaps to the next video and DpadUp back to the previous one.
            d.Send("DpadDown");
            Assert.Equal(Videos + "Video%203.mp4 playing", d.Video);
            d.Send("DpadUp");
            Assert.Equal(Videos + "Video%202.mp4 playing", d.Video);
            // Back leaves full screen and leaves the video paused, not stopped.
            d.Send("Back");
            Assert.Contains("fullscreen-video: no", d.Screen);
            Assert.Equal(Videos + "Video%202.mp4 paused", d.Video);
        }

        [Fact]
        public void PlayPauseAndHomeThenComingBack()
        {
            using var d = new DeviceSession();
            d.Send("DpadRight", "DpadRight", "DpadRight", "Enter");
            Assert.Equal(Videos + "Live%201.ts playing", d.Video);
            d.Send("MediaPlayPause");
            Assert.Equal(Videos + "Live%201.ts paused", d.Video);
            d.Send("MediaPlayPause");
            Assert.Equal(Videos + "Live%201.ts playing", d.Video);
            // The status line reads 12 of 15 volume steps, brightness -1 and one wake lock while
            // playing.
            Assert.Contains("volume: 12/15  brightness: -1  wake-locks: 1", d.Send("VolumeUp"));
            // Home stops a live stream and releases its wake lock; return starts it again.
            d.Send("home");
            Assert.Equal(Videos + "Live%201.ts stopped", d.Video);
            Assert.Contains("wake-locks: 0", d.Screen);
            d.Send("return");
            Assert.Equal(Videos + "Live%201.ts playing", d.Video);
            Assert.Contains("wake-locks: 1", d.Screen);

            // Movie playback is paused rather than stopped on home, and return resumes it.
            d.Send("DpadRight", "Enter", "home");
            Assert.Equal(Videos + "Cinema%201.mp4 paused", d.Video);
            d.Send("return");
            Assert.Equal(Videos + "Cinema%201.mp4 playing", d.Video);
        }

        [Fact]
        public void SeekButtonsMoveTheSliderAndThePlayer()
        {
            using var d = new DeviceSession(phone: true);
            // The phone plays Movie 1 by taps, goes full screen with doubletap, waits three
            // seconds, and taps the video to bring up the slider at 0.
            d.Send("tap Movie", "tap Movie 1", "doubletap video", "wait 3", "tap video");
            Assert.Contains("<slider: 0>", d.Screen);
            // Each next.png tap adds 0.01 to the slider (two taps give 0.02) and back.png
            // subtracts 0.01. The player position is checked within a range because playback keeps
            // running.
            d.Send("tap next.png", "tap next.png");
            Assert.Contains("<slider: 0.02>", d.Screen);
            Assert.InRange(d.Position, 0.02, 0.1);
            d.Send("tap back.png");
            Assert.Contains("<slider: 0.01>", d.Screen);
            Assert.InRange(d.Position, 0.01, 0.06);
        }

        [Fact]
        public void InFullScreenYellowAndGreenCycleAudioAndSubtitleShowingTheirNames()
        {
            using var d = new DeviceSession();
            // Four DpadRight presses reach Movie; Enter plays it and the second Enter goes full
            // screen.
            d.Send("DpadRight", "DpadRight", "DpadRight", "DpadRight", "Enter", "Enter");
            Assert.Contains("\nTrack 1 - [English]\n", d.Send("ProgGreen"));
            // The wait lets ten seconds pass before ProgYellow switches to the second audio track.
            Assert.Contains("\nTrack 2 - [German]\n", d.Send("wait 10", "ProgYellow"));
        }

        [Fact]
        public void GreenAddsAFavouriteAndRemovesItInTheFavouriteTab()
        {
            using var d = new DeviceSession();
            // ProgGreen stars Series 2 and saves it as JSON in FAVORITE0.
            Assert.Contains("\nSeries 1\n*Series 2*  (star.png)\n", d.Send("DpadRight", "DpadDown", "ProgGreen"));
            Assert.Contains("\"Name\":\"Series 2\"", d.DataFile("FAVORITE0"));
            Assert.Contains("\n*Sport 1*\n[logo.png]\n", d.Send("DpadRight"));
            Assert.Contains("*FAVORITE*  (star.png)\nSeries 2  (star.png)\n", d.Send("DpadLeft", "DpadLeft"));
            // In the FAVORITE tab, DpadDown to the saved row and ProgGreen remove it from both the
            // screen and the file.
            Assert.Contains("*FAVORITE*  Series", d.Send("DpadDown", "ProgGreen"));
            Assert.DoesNotContain("Series 2", d.Screen);
            Assert.DoesNotContain("Series 2", d.DataFile("FAVORITE0"));
        }

        [Fact]
        public void YellowLocksATabWithAPinThatOpensItAndIsKeptAfterARestart()
        {
            // A folder owned by the test, so the second session starts from the files the first
            // one wrote.
            var data = Directory.CreateTempSubdirectory("gestures-test-").FullName;
            using (var d = new DeviceSession(data))
            {
                d.Send("DpadRight");
                Assert.Contains("<entry:  focused>", d.Send("ProgYellow"));
                // A three-digit PIN followed by done is refused with "Pin Error".
                Assert.Contains("alert: Pin Error |", d.Send("type 123", "done"));
                // Four digits are accepted without done. Locked tab names go to LOCKED0 and the
                // PIN to NETIPTVPIN.
                d.Send("ProgYellow", "type 1234");
                Assert.Equal("[\"Series\"]", d.DataFile("LOCKED0"));
                Assert.Equal("1234", d.DataFile("NETIPTVPIN"));
                // The locked tab shows a lock image instead of its rows.
                Assert.Contains("*Series*  Sport  Live  Movie  Radio\n[locked.png]\n[logo.png]\n", d.Send("DpadRight"));
                // DpadUp on the locked tab asks for the PIN, and 9999 is refused.
                Assert.Contains("<entry:  focused>", d.Send("DpadUp"));
                Assert.Contains("alert: Wrong Pin |", d.Send("type 9999"));
                // The same PIN locks Sport too, and LOCKED0 lists both tabs in the order they were
                // locked.
                d.Send("DpadRight", "ProgYellow", "type 1234");
                Assert.Equal("[\"Series\",\"Sport\"]", d.DataFile("LOCKED0"));
                Assert.Contains("\nSeries 1\nSeries 2\n", d.Send("DpadDown", "type 1234"));
            }
            using (var d = new DeviceSession(data))
            {
                // After the restart the list is loaded with key 1. The stored PIN still applies,
                // so 5555 is refused and both locks remain.
                d.Send("1", "DpadRight", "ProgYellow");
                Assert.Contains("alert: Wrong Pin |", d.Send("type 5555"));
                Assert.Equal("[\"Series\",\"Sport\"]", d.DataFile("LOCKED0"));
            }
        }

        [Fact]
        public void ANumberKeyLoadsThatListWhileOthersAreIgnored()
        {
            using var d = new DeviceSession();
            // ProgBlue and key 2 leave the demo tab names as they were; 1 loads list one, whose
            // tab names are in capitals.
            Assert.Contains("*FAVORITE*  " + Tabs.Substring(10), d.Send("ProgBlue", "2"));
            Assert.Contains("*FAVORITE*  SERIES  SPORTS  LIVE  MOVIE  RADIO\n", d.Send("1"));
        }

        [Fact]
        public void ZeroReloadsBackToTheFirstTabAndStopsPlayback()
        {
            using var d = new DeviceSession();
            d.Send("DpadRight", "DpadRight", "DpadRight", "Enter");
            // 0 goes back to the first tab and stops the live stream that was playing.
            Assert.Contains("*FAVORITE*  Series", d.Send("0"));
            Assert.Equal(Videos + "Live%201.ts stopped", d.Video);
        }

        [Fact]
        public void InfoMacAndVersionKeysShowTheirText()
        {
            using var d = new DeviceSession();
            // Info replaces the licence text with the key help. ProgRed then shows the device
            // address instead of the help, and Guide shows the version.
            Assert.Contains("\nCHANNEL+/CHANNEL-: switches page\n", d.Send("Info"));
            Assert.DoesNotContain("Limited test period", d.Screen);
            Assert.Contains("\n02:00:00:00:00:01", d.Send("ProgRed"));
            Assert.DoesNotContain("CHANNEL+", d.Screen);
            Assert.Contains("\n2.4.0", d.Send("Guide"));
        }

        [Fact]
        public void LongPressHelperRunsTheChosenEntry()
        {
            using var d = new DeviceSession();
            // A long press on DpadCenter opens the helper list. Up then Down moves the choice, and
            // Enter runs it, closing the list and leaving the subtitle help.
            Assert.Contains("\n(i) Information\n", d.Send("long DpadCenter"));
            d.Send("DpadUp", "DpadDown");
            Assert.DoesNotContain("Information", d.Send("Enter"));
            Assert.Contains("\nC Change subtitle in movie if any exist.\n", d.Screen);
        }

        [Fact]
        public void SearchFiltersNamesPlaysTheChoiceAndBackReturnsTheRemote()
        {
            using var d = new DeviceSession();
            d.Send("DpadLeft");
            // Enter on the tab reached with DpadLeft opens the search popup with an empty focused
            // entry.
            Assert.Contains("popup:\n<entry:  focused>\n", d.Send("Enter"));
            // Typing "ra" lists the matching names with the first one focused. DpadDown and Enter
            // play Radio 2 and close the popup.
            Assert.Contains("<entry: ra focused>\n*Radio 1*\nRadio 2\nRadio 3\n", d.Send("type ra"));
            d.Send("DpadDown", "Enter");
            Assert.DoesNotContain("popup:", d.Screen);
            Assert.Equal(Videos + "Radio%202.mp3 playing", d.Video);

            d.Send("DpadLeft", "Enter");
            // Back closes a reopened popup, and DpadRight then moves tabs again, showing the
            // remote keys reach the page once more.
            Assert.DoesNotContain("popup:", d.Send("Back"));
            Assert.Contains("FAVORITE  *Series*", d.Send("DpadRight"));
        }

        [Fact]
        public void PhoneTapsSlidersAndTurning()
        {
            using var d = new DeviceSession(phone: true);
            // A phone starts in portrait without Lock/Unlock; the control appears in landscape.
            Assert.Contains("orientation: portrait", d.Screen);
            Assert.DoesNotContain("Lock/Unlock", d.Screen);
            Assert.Contains("orientation: landscape", d.Send("rotate landscape"));
            Assert.Contains("Lock/Unlock", d.Screen);
            Assert.Contains("*Live*  Movie  Radio\n*Live 1*\n", d.Send("tap Live"));
            d.Send("tap Live 2");
            Assert.Equal(Videos + "Live%202.ts playing", d.Video);
            Assert.Contains("fullscreen-video: yes", d.Send("doubletap video"));
            // Slides are percentages: 40 of 15 volume steps gives 6, and 30 gives brightness 0.3.
            Assert.Contains("volume: 6/15", d.Send("slide volume.png 40"));
            Assert.Contains("brightness: 0.3", d.Send("slide summer.png 30"));
        }

        [Fact]
        public void TheStoredDeviceAddressIsSettledAfterStart()
        {
            // A fresh data folder gets the device address written to MACAPP.
            using (var d = new DeviceSession())
                Assert.Equal("02:00:00:00:00:01", d.DataFile("MACAPP"));

            var data = Directory.CreateTempSubdirectory("gestures-test-").FullName;
            // A stored value that is not an address is replaced after start; a valid stored
            // address is kept.
            File.WriteAllText(Path.Combine(data, "MACAPP"), "bs-old\n");
            using (var d = new DeviceSession(data))
                Assert.Equal("02:00:00:00:00:01", d.DataFile("MACAPP"));

            File.WriteAllText(Path.Combine(data, "MACAPP"), "AA:BB:CC:DD:EE:FF\n");
            using (var d = new DeviceSession(data))
                Assert.Equal("AA:BB:CC:DD:EE:FF", d.DataFile("MACAPP"));
        }

        [Fact]
        public void WithoutTheServersTheOfflineDemoAndTheTrialNoticeShow()
        {
            using var d = new DeviceSession(proxy: "http://127.0.0.1:9");
            Assert.Contains("Limited test period are 7 days.", d.Screen);
            Assert.Contains("*FAVORITE*  " + Tabs.Substring(10), d.Screen);
            Assert.Contains("\n*Series 1*\nSeries 2\n", d.Send("DpadRight"));
        }
    }
}

/// <summary>
/// Raises each AppHost event by hand and checks how OverlayViewModel responds. Recording shows the
/// waveform and takes level and translate updates, and stopping shows a spinner. Processing shows
/// OutputWarning, and completion shows Confirmed, which hides by itself within five seconds. A new
/// recording replaces an error, and a cancel clears it.
/// </summary>
public class OverlayTests
{
    [Fact]
    public async Task OverlayModesFollowTheHubEvents()
    {
        var vm = new OverlayViewModel();
        var host = AppHost.Instance;

        host.RaiseRecordingStarted();
        Assert.Equal(OverlayState.RecordingWaveform, vm.DisplayMode);
        host.RaiseAudioLevelChanged(0.5f);
        host.RaiseTranslateModeChanged(true);
        Assert.Equal(0.5f, vm.AudioLevel);
        Assert.True(vm.IsTranslateMode);
        host.RaiseRecordingStopped();
        Assert.Equal(OverlayState.Spinner, vm.DisplayMode);
        host.RaiseProcessingStarted();
        Assert.Equal(OverlayState.OutputWarning, vm.DisplayMode);
        host.RaiseProcessingCompleted();
        Assert.Equal(OverlayState.Confirmed, vm.DisplayMode);
        // Polls up to 50 times at 100 ms, so Confirmed has five seconds to hide.
        for (int i = 0; i < 50 && vm.DisplayMode != OverlayState.Hidden; i++)
            await Task.Delay(100);
        Assert.Equal(OverlayState.Hidden, vm.DisplayMode);

        host.RaiseErrorOccurred();
        Assert.Equal(OverlayState.Error, vm.DisplayMode);
        host.RaiseRecordingStarted();
        // Waiting two seconds checks that the earlier error does not later take the display back
        // from the new recording.
        await Task.Delay(2000);
        Assert.Equal(OverlayState.RecordingWaveform, vm.DisplayMode);
        host.RaiseRecordingCancelled();
        Assert.Equal(OverlayState.Hidden, vm.DisplayMode);
    }
}

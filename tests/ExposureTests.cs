/*
 * Checks that the film is asked for an exposure only once the camera's exposure setting is on. The
 * exposure is given in stops over what full sun wants, and a grey filter takes its stops off that
 * figure.
 */
using Xunit;

// J5: exposure by the camera.
public class ExposureTests
{
    [Fact]
    public void TheCameraAsksTheFilmForItsStopsFromFullSuns()
    {
        var cameras = Run.Host("set on true", "frames 2", "camera", "set exposure 1", "frames 2", "camera", "key K alt", "wheel 100", "frames 1",
            "screen", "set filter 2", "frames 2", "camera", "screen").Split("camera at ");
        Assert.Contains("film: nothing asked", cameras[1]);
        // f/2.8, 1/120 s, ISO 100 lets in 27 times full sun's f/16, 1/100 s, ISO 100.
        Assert.Contains("film: asked by Cinema Camera: exposure 4.77 stops, by hand", cameras[2]);
        // The aperture gives 2·log2(16/2.8) = 5.03 stops and the shorter shutter log2(100/120) =
        // -0.26, which makes 4.77, shown rounded as 4.8.
        Assert.Contains("Exposure by the camera: 4.8 stops over what full sun wants.", cameras[2]);
        // The filter takes 2 stops off: 4.77 − 2 = 2.77.
        Assert.Contains("exposure 2.77 stops", cameras[3]);
        Assert.Contains("Exposure by the camera: 2.8 stops over what full sun wants, with the filter.", cameras[3]);
    }
}

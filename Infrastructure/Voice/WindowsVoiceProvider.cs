using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using MeldeTro.Application.Voice;

namespace MeldeTro.Infrastructure.Voice;

/// <summary>
/// Windows voices (System.Speech / SAPI) through PowerShell, written to a WAV file.
/// </summary>
public sealed class WindowsVoiceProvider : IVoiceProvider
{
    public VoiceProviderType ProviderType => VoiceProviderType.Windows;

    public string DisplayName => "Windows (System.Speech)";

    public async Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Any failure, including a script error or PowerShell not starting, reads as
            // unavailable.
            return (await GetAvailableVoicesAsync(cancellationToken).ConfigureAwait(false)).Count > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<VoiceResult> GenerateAsync(VoiceRequest request, CancellationToken cancellationToken = default)
    {
        var outputPath = string.IsNullOrWhiteSpace(request.OutputFile)
            ? Path.Combine(Path.GetTempPath(), $"meldetro-tts-{Guid.NewGuid():N}.wav")
            : request.OutputFile;
        // Text, voice, language and path enter as Base64 of UTF-8, so quotes or newlines cannot
        // break the quoted literals. Numbers use the invariant culture, so a comma decimal
        // separator cannot break the script. A voice that fails to select is ignored and the
        // default voice speaks. Speed is clamped to 0.5–2.0 and pitch to 0–2, then mapped to SSML
        // percents: speed 1.25 gives +25%, pitch 1.5 gives +25%, and pitch 0 gives -50%. The text
        // is XML-escaped before it goes into the SSML.
        var script = $@"$ErrorActionPreference = 'Stop'
Add-Type -AssemblyName System.Speech
$text = [System.Text.Encoding]::UTF8.GetString([Convert]::FromBase64String('{ToBase64(request.Text)}'))
$voiceName = [System.Text.Encoding]::UTF8.GetString([Convert]::FromBase64String('{ToBase64(request.Speaker)}'))
$explicitLang = [System.Text.Encoding]::UTF8.GetString([Convert]::FromBase64String('{ToBase64(request.Language)}'))
$outputPath = [System.Text.Encoding]::UTF8.GetString([Convert]::FromBase64String('{ToBase64(outputPath)}'))
$rateValue = [double]{request.Speed.ToString(CultureInfo.InvariantCulture)}
$pitchValue = [double]{request.Pitch.ToString(CultureInfo.InvariantCulture)}
$synth = New-Object System.Speech.Synthesis.SpeechSynthesizer
if (-not [string]::IsNullOrWhiteSpace($voiceName)) {{
  try {{ $synth.SelectVoice($voiceName) }} catch {{ }}
}}
$voiceLang = if (-not [string]::IsNullOrWhiteSpace($explicitLang)) {{ $explicitLang }} else {{ $synth.Voice.Culture.Name }}
$escapedText = [System.Security.SecurityElement]::Escape($text)
$ratePercent = [int][Math]::Round(([Math]::Max(0.5, [Math]::Min(2.0, $rateValue)) - 1.0) * 100)
$pitchPercent = [int][Math]::Round(([Math]::Max(0.0, [Math]::Min(2.0, $pitchValue)) - 1.0) * 50)
$ssml = ""<speak version='1.0' xml:lang='$voiceLang'><prosody rate='$($ratePercent)%' pitch='$($pitchPercent)%'>$escapedText</prosody></speak>""
$synth.SetOutputToWaveFile($outputPath)
$synth.SpeakSsml($ssml)
$synth.Dispose()";

        var (exitCode, _, error) = await RunPowerShellAsync(script, cancellationToken).ConfigureAwait(false);
        // Both checks are needed, because a zero exit code alone does not prove the file was
        // written.
        if (exitCode != 0 || !File.Exists(outputPath))
        {
            return VoiceResult.Fail(string.IsNullOrWhiteSpace(error) ? "PowerShell no pudo generar el audio TTS." : error, ProviderType);
        }

        var (durationSeconds, sampleRate) = WaveFileInfo.Read(outputPath);
        return VoiceResult.Ok(outputPath, durationSeconds, sampleRate, ProviderType);
    }

    public async Task<IReadOnlyList<VoiceOption>> GetAvailableVoicesAsync(CancellationToken cancellationToken = default)
    {
        // @($voices) makes ConvertTo-Json emit an array even for zero or one voice, which the list
        // deserialization needs. The camelCase keys are matched case-insensitively by the Web
        // defaults below.
        const string script = """
            $ErrorActionPreference = 'Stop'
            Add-Type -AssemblyName System.Speech
            $synth = New-Object System.Speech.Synthesis.SpeechSynthesizer
            $voices = $synth.GetInstalledVoices() |
              Where-Object { $_.Enabled } |
              ForEach-Object {
                $info = $_.VoiceInfo
                [pscustomobject]@{ id = $info.Name; displayName = $info.Name; language = $info.Culture.Name; gender = [string]$info.Gender; description = $info.Description }
              }
            ConvertTo-Json -InputObject @($voices) -Compress -Depth 4
            """;

        var (exitCode, output, error) = await RunPowerShellAsync(script, cancellationToken).ConfigureAwait(false);
        if (exitCode != 0)
        {
            // Carries PowerShell's error text. IsAvailableAsync turns it into false; other callers
            // see the exception.
            throw new InvalidOperationException(error);
        }

        return JsonSerializer.Deserialize<List<VoiceOption>>(output, new JsonSerializerOptions(JsonSerializerDefaults.Web)) ?? [];
    }

    /// <summary>
    /// Null becomes an empty string, so the script always receives a valid Base64 literal.
    /// </summary>
    private static string ToBase64(string? value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));

    private static async Task<(int ExitCode, string Output, string Error)> RunPowerShellAsync(string script, CancellationToken cancellationToken)
    {
        // -EncodedCommand expects Base64 of UTF-16LE, hence Encoding.Unicode.
        var startInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand {Convert.ToBase64String(Encoding.Unicode.GetBytes(script))}",
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

        using var process = Process.Start(startInfo)
            ?? throw new InvalidOperationException("No se pudo iniciar PowerShell para el TTS de Windows.");
        // Both streams start reading before the wait, so a full pipe buffer cannot stall the child
        // process.
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();
        // On cancellation the child is killed. InvalidOperationException means it had already
        // exited. WaitForExitAsync then throws OperationCanceledException.
        using var registration = cancellationToken.Register(() => { try { process.Kill(); } catch (InvalidOperationException) { } });
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        // Trimmed, so JSON parsing and error messages get no trailing newlines.
        return (process.ExitCode, (await outputTask.ConfigureAwait(false)).Trim(), (await errorTask.ConfigureAwait(false)).Trim());
    }
}

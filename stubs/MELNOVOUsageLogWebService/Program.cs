// Stand-in for the MELNOVO usage log web service (MELNOVOUsageLogWebService.asmx), which can't be
// had here. It serves the two operations the agent's proxy calls: uploadUsageLogFileChunk writes
// each chunk at its offset into the received file, and checkFileHash returns the SHA1 hash of
// what was received, in the form the agent compares.
// Start: dotnet MELNOVOUsageLogWebService.dll --urls http://127.0.0.1:54928 --ReceivedFiles DIR
using System.Security.Cryptography;
using System.ServiceModel;
using SoapCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSoapCore();
builder.Services.AddSingleton(new UsageLogService(builder.Configuration["ReceivedFiles"] ?? "ReceivedFiles"));
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<UsageLogService>("/MELNOVOUsageLogWebService.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run();

[ServiceContract(Namespace = "http://norritor-inc.com/melnovo/usagelog/")]
public class UsageLogService
{
    private readonly string receivedFiles;

    public UsageLogService(string receivedFiles)
    {
        this.receivedFiles = Path.GetFullPath(receivedFiles);
    }

    /// <summary>
    /// The received file of that name, in a folder for the customer and location code
    /// </summary>
    private string receivedFile(string fileName, string customerCode, string locationCode)
    {
        return Path.Combine(receivedFiles, customerCode + "_" + locationCode, Path.GetFileName(fileName));
    }

    [OperationContract(Action = "http://norritor-inc.com/melnovo/usagelog/uploadUsageLogFileChunk")]
    public void uploadUsageLogFileChunk(string fileName, string customerCode, string locationCode, byte[] buffer, long offset, int fileType)
    {
        string path = receivedFile(fileName, customerCode, locationCode);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // A first chunk starts the file anew.
        using (FileStream file = new FileStream(path, offset == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
        {
            file.Position = offset;
            file.Write(buffer, 0, buffer.Length);
        }
    }

    [OperationContract(Action = "http://norritor-inc.com/melnovo/usagelog/checkFileHash")]
    public string checkFileHash(string fileName, string customerCode, string locationCode, string inputFileHash, string inputEncryptedFileHash, byte[] encryptedKey, short algoId, short fileType)
    {
        string path = receivedFile(fileName, customerCode, locationCode);
        if (!File.Exists(path))
        {
            return "";
        }
        using (SHA1 sha1 = SHA1.Create())
        using (FileStream file = File.OpenRead(path))
        {
            return BitConverter.ToString(sha1.ComputeHash(file));
        }
    }
}

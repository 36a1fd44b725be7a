/*
 * Runs one directory sync and pushes the results to presigned upload URLs.
 * ProcessActiveDirectories resolves a customer ID, then passes a shared DirectoryCache through
 * DirectoryExtractor, DirectoryTransformer and RelayWriter, checking Control for a stop between
 * stages, and finally posts the written file. Every stage change and failure is written into the
 * one Status object and handed to the Progress callback. The OneRoster and CSV entry points
 * instead check that an export exists, upload it through FetchPresignedURL and PostPresignedFile,
 * and then rotate it into a timestamped copy.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace RDS
{
    class DirectoryWorker
    {
        /// <summary>
        /// The callback receives the same WorkerStatus instance on every call, so a handler that
        /// keeps it will also see later changes.
        /// </summary>
        public delegate void ProgressDelegate(WorkerStatus status);

        /// <summary>
        /// Optional: every report is guarded by a null check, so leaving this null just silences
        /// progress.
        /// </summary>
        public ProgressDelegate Progress = null;
        public WorkerStatus Status;
        /// <summary>
        /// Must be set before ProcessActiveDirectories runs, because it is read without a null
        /// check and is also handed to the extractor and the transformer.
        /// </summary>
        public WorkerControl Control;

        public DirectoryWorker()
        {
            Status = new WorkerStatus();
        }

        /// <summary>
        /// Asks the presign service for upload parameters with a POST that writes no body and
        /// carries the customer ID and API key as headers. The reply is JSON whose s3_location
        /// holds the target url and a fields object. The method returns the parsed JSON or throws.
        /// </summary>
        public JObject FetchPresignedURL(string customerID, string url, string key)
        {
            Program.Logger.Debug("FetchPresignedURL: url = '" + url + "'");

            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";

            request.ContentType = "application/json";
            request.Headers.Add("customerid", customerID);
            request.Headers.Add("x-api-key", key);
            HttpWebResponse r = null;
            try
            {
                r = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // ex.Response is null when no HTTP reply arrived, for example on a connection
                // failure. In that case only the generic error below is thrown.
                r = (HttpWebResponse)ex.Response;
                if (r != null)
                {
                    HttpStatusCode status = r.StatusCode;
                    r.Close();
                    // A 403 reply is reported with the licensing message for this customer instead
                    // of the generic error, and it is not logged here.
                    if (HttpStatusCode.Forbidden == status) // licensing error
                    {
                        throw new Exception(string.Format(Program.LicenseError, customerID));
                    }
                }

                string message = "Failed to request presigned URL";
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }

            string content = new System.IO.StreamReader(r.GetResponseStream()).ReadToEnd();
            // Closed, so the connection goes back to the pool.
            r.Close();

            // A reply with no body at all gets its own error rather than reaching the JSON parser.
            if (content.Length == 0)
            {
                string message = "Received empty presigned URL response";
                Program.Logger.Error(message);
                throw new Exception(message);
            }

            try
            {
                return JObject.Parse(content);
            }
            catch (Exception ex)
            {
                string message = "Failed to parse presigned URL JSON response";
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Writes a multipart/form-data POST in this order: one part per entry in data, in the
        /// dictionary's enumeration order, then the file as an application/zip part, then the
        /// closing delimiter. The file is copied in 4096-byte chunks, and no ContentLength is set.
        /// </summary>
        public void PostPresignedFile(string url, string filename, Dictionary<string, string> data)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // 7,200,000 ms gives GetRequestStream and GetResponse two hours each.
            request.Timeout = 7200000;
            // The boundary is a run of dashes plus the current tick count in hex, which makes a
            // clash with form values or file bytes unlikely.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            // Each delimiter starts with CRLF, so writing it also ends the previous part's
            // content. Before the first part, it just adds a leading blank line.
            byte[] boundaryBytes = Encoding.ASCII.GetBytes(string.Format("\r\n--{0}\r\n", boundary));
            using (var requestStream = request.GetRequestStream())
            {
                string tos = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
                string formitem;
                byte[] formitembytes;

                foreach (KeyValuePair<string, string> entry in data)
                {
                    requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    formitem = string.Format(tos, entry.Key, entry.Value);
                    formitembytes = Encoding.UTF8.GetBytes(formitem);
                    requestStream.Write(formitembytes, 0, formitembytes.Length);
                }

                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                tos = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

                // The filename parameter in the part header is the full path as passed in, not
                // just the file's name.
                formitem = string.Format(tos, "file", filename, "application/zip");
                formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                requestStream.Write(formitembytes, 0, formitembytes.Length);

                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead = 0;
                    while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                    }
                }

                // The closing delimiter ends with '--', and its leading CRLF terminates the file
                // bytes.
                formitembytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                requestStream.Write(formitembytes, 0, formitembytes.Length);
            }

            // This reads data["key"], so a dictionary without a "key" entry throws
            // KeyNotFoundException here, after the body has already been written.
            Program.Logger.Debug("Uploading file " + filename + " to presigned URL " + url + " as " + data["key"]);
            try
            { 
                // GetResponse waits for the server's reply to the written body. A non-success
                // status throws WebException, which is logged and wrapped.
                var r = (HttpWebResponse)request.GetResponse();
                r.Close();
            }
            catch (Exception ex)
            {
                string message = "Failed to upload file to presigned URL";
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Uploads the directory file to the Active Directory presign target. Unlike
        /// PostPresignedFile, it builds the whole form in memory as one string: the eight fields in
        /// the listed order, then the file base64-encoded as an ordinary field named file rather
        /// than a file part. The body is therefore about 4/3 of the file size plus headers, and its
        /// exact byte count is set as ContentLength.
        /// </summary>
        public void UploadActiveDirectoryFile(string customerID, string filename)
        {
            JObject presigned = FetchPresignedURL(customerID, Program.DirectoryPresignURL, Program.PresignKey);
            JToken s3 = presigned["s3_location"];
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create((string)s3["url"]);
            request.Method = "POST";
            request.Timeout = 7200000; // 2 hours
            // Base64 text never contains '-', so the file field can't produce a '--' delimiter
            // line for this fixed boundary.
            MIMEBuilder builder = new MIMEBuilder("9431149156168");
            request.ContentType = string.Format("multipart/form-data; boundary={0}", builder.Tag);
            // key is listed last, so it is the final field before the file. A field missing from
            // the response is cast to null and written as an empty value.
            string[] fields = new string[] { "bucket", "X-Amz-Algorithm", "X-Amz-Credential", "X-Amz-Date", "X-Amz-Security-Token", "Policy", "X-Amz-Signature", "key" };
            JToken fieldsToken = s3["fields"];
            foreach (string name in fields)
            {
                builder.AddFormData(name, (string)fieldsToken[name]);
            }
            byte[] bytes = null;
            try
            {
                bytes = File.ReadAllBytes(filename);
            }
            catch (Exception ex)
            {
                string message = string.Format("Failed to read upload file {0}", filename);
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }
            string base64 = null;
            try
            {
                // Base64 grows the data by a third: a 3,000,000-byte file becomes 4,000,000
                // characters.
                base64 = Convert.ToBase64String(bytes);
            }
            catch (Exception ex)
            {
                string message = string.Format("Failed to convert {0} bytes in upload file to base64", bytes.Length);
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }
            try
            {
                builder.AddFormData("file", base64);
            }
            catch (Exception ex)
            {
                string message = string.Format("Failed to add {0} bytes of base64 for upload file to form data", base64.Length);
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }
            builder.Finish();
            string form = builder.ToString();
            try
            {
                // ASCII is enough because base64, the boundary and the header text are all ASCII.
                // Any non-ASCII character in a field value would be sent as '?'.
                byte[] data = Encoding.ASCII.GetBytes(form);
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Failed to write {0} bytes of data for upload file to HTTP request stream", base64.Length);
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }
            // Logged after the body is written but before the reply is read.
            Program.Logger.Info(string.Format("Uploading file {0} to presigned URL {1} as {2}", filename, (string)s3["url"], (string)fieldsToken["key"]));
            try
            {
                var r = (HttpWebResponse)request.GetResponse();
                r.Close();
            }
            catch (Exception ex)
            {
                string message = "Failed to upload directory file";
                Program.Logger.Error(message + ": " + ex.Message);
                throw new Exception(message, ex);
            }
        }

        /// <summary>
        /// Keeps rolling timestamped copies of an export. A copy is named basename-yyyyMMddHHmmss
        /// plus the extension, which is exactly 15 characters longer than filename. Before the
        /// rename, the oldest copies are deleted until max - 1 remain, so at most max copies exist
        /// afterwards.
        /// </summary>
        public void RotateFilenames(string location, string filename, int max)
        {
            string basename = Path.GetFileNameWithoutExtension(filename);
            string extension = Path.GetExtension(filename);
            List<DateTime> filenames = new List<DateTime>();
            foreach (string timestampedFilename in System.IO.Directory.GetFiles(location))
            {
                string file = Path.GetFileName(timestampedFilename);
                // The length, prefix and suffix checks pick out copies. For example, with filename
                // report.csv (10 characters), only 25-character names of the form report- plus 14
                // characters plus .csv qualify.
                if (file.Length == filename.Length + 15 && file.StartsWith(basename + "-") && file.EndsWith(extension))
                {
                    // The 14 characters after the dash must parse as a timestamp. A same-length
                    // name that doesn't parse throws FormatException out of the method, before
                    // anything is deleted or renamed.
                    DateTime timestamp = DateTime.ParseExact(file.Substring(basename.Length + 1, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    filenames.Add(timestamp);
                }
            }
            if (filenames.Count >= max)
            {
                filenames.Sort();
                // Deletes Count - max + 1 of the oldest copies. With max 3 and 5 copies, 3 are
                // removed, leaving 2 plus the one about to be created.
                for (int deleteable = 0, count = filenames.Count - max + 1; deleteable < count; deleteable++)
                {
                    // The name is rebuilt from the parsed timestamp in the same format, so it
                    // matches the file found above.
                    string deletefn = Path.Combine(location, basename + "-" + filenames[deleteable].ToString("yyyyMMddHHmmss") + extension);
                    Program.Logger.Info("Deleting expired filename " + deletefn);
                    try
                    {
                        // A failed delete is only logged, and rotation continues.
                        File.Delete(deletefn);
                    }
                    catch (Exception t)
                    {
                        Program.Logger.Error(String.Format("Error deleting expired filename {0}: {1}", deletefn, t.ToString()));
                    }
                }
            }
            var filenameFn = Path.Combine(location, filename);
            // Uses local time to the second. If a copy with that stamp already exists, File.Move
            // throws, the failure is only logged, and the original file stays in place.
            var renamefn = Path.Combine(location, basename + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + extension);
            Program.Logger.Info("Renaming and preserving filename " + filenameFn + " to " + renamefn);
            try
            {
                File.Move(filenameFn, renamefn);
            }
            catch (Exception t)
            {
                Program.Logger.Error(String.Format("Error renaming file {0} to {1}: {2}", filenameFn, renamefn, t.ToString()));
            }
        }

        /// <summary>
        /// Gets OneRoster upload parameters, copies the eight presigned fields into a dictionary in
        /// the listed order, and hands them to PostPresignedFile with the file.
        /// </summary>
        public void UploadOneRosterFile(string customerID, string filename)
        {
            JToken s3 = FetchPresignedURL(customerID, Program.OneRosterPresignURL, Program.PresignKey)["s3_location"];
            string url = (string)s3["url"];
            string[] fields = new string[] { "bucket", "X-Amz-Algorithm", "X-Amz-Credential", "X-Amz-Date", "X-Amz-Security-Token", "Policy", "X-Amz-Signature", "key" };
            JToken token = s3["fields"];
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string name in fields)
            {
                data.Add(name, (string)token[name]);
            }
            PostPresignedFile(url, filename, data);
        }

        /// <summary>
        /// Requires the export to already exist in ORDirectory. Rotation runs only if the upload
        /// did not throw, so a failed upload leaves the file in place for the next run.
        /// </summary>
        public void UploadOneRosterFile(Settings settings)
        {
            string onerosterFilename = Path.Combine(settings.ORDirectory, Program.OneRosterFilename);
            Program.Logger.Info(string.Format("Upload OneRoster File: looking for file {0}.", onerosterFilename));
            if (!File.Exists(onerosterFilename))
            {
                throw new System.Exception(onerosterFilename + " file not found.");
            }
            UploadOneRosterFile(settings.RelayCustomerID, onerosterFilename);
            RotateFilenames(settings.ORDirectory, Program.OneRosterFilename, 3);
        }

        /// <summary>
        /// Follows the same flow as the OneRoster upload, but against the v3 CSV presign endpoint.
        /// </summary>
        public void Uploadv3CSVFile(string customerID, string filename)
        {
            JToken s3 = FetchPresignedURL(customerID, Program.v3CSVPresignURL, Program.PresignKey)["s3_location"];
            string url = (string)s3["url"];
            string[] fields = new string[] { "bucket", "X-Amz-Algorithm", "X-Amz-Credential", "X-Amz-Date", "X-Amz-Security-Token", "Policy", "X-Amz-Signature", "key" };
            JToken token = s3["fields"];
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string name in fields)
            {
                data.Add(name, (string)token[name]);
            }
            PostPresignedFile(url, filename, data);
        }

        /// <summary>
        /// Uploads the v3 CSV export from CSVDirectory, then rotates it, keeping three timestamped
        /// copies.
        /// </summary>
        public void Uploadv3CSV(Settings settings)
        {
            string output = Path.Combine(settings.CSVDirectory, Program.v3CSVFilename);
            Program.Logger.Info(string.Format("Upload v3 CSV: looking for file {0}.", output));
            if (!File.Exists(output))
            {
                throw new System.Exception(output + " file not found.");
            }
            Uploadv3CSVFile(settings.RelayCustomerID, output);
            RotateFilenames(settings.CSVDirectory, Program.v3CSVFilename, 3);
        }

        /// <summary>
        /// Differs from Uploadv3CSVFile only in the presign endpoint it asks.
        /// </summary>
        public void Uploadv2CSVFile(string customerID, string filename)
        {
            JToken s3 = FetchPresignedURL(customerID, Program.v2CSVPresignURL, Program.PresignKey)["s3_location"];
            string url = (string)s3["url"];
            string[] fields = new string[] { "bucket", "X-Amz-Algorithm", "X-Amz-Credential", "X-Amz-Date", "X-Amz-Security-Token", "Policy", "X-Amz-Signature", "key" };
            JToken token = s3["fields"];
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string name in fields)
            {
                data.Add(name, (string)token[name]);
            }
            PostPresignedFile(url, filename, data);
        }

        /// <summary>
        /// Uploads and rotates the v2 CSV export from CSVDirectory, the same way Uploadv3CSV does.
        /// </summary>
        public void Uploadv2CSV(Settings settings)
        {
            string output = Path.Combine(settings.CSVDirectory, Program.v2CSVFilename);
            Program.Logger.Info(string.Format("Upload v2 CSV: looking for file {0}.", output));
            if (!File.Exists(output))
            {
                throw new System.Exception(output + " file not found.");
            }
            Uploadv2CSVFile(settings.RelayCustomerID, output);
            RotateFilenames(settings.CSVDirectory, Program.v2CSVFilename, 3);
        }

        /// <summary>
        /// Runs the Active Directory sync end to end. Every failure sets Status to Error with a
        /// message, reports it and returns without throwing, while a stop request returns without a
        /// final report. With NoSync or no directory address configured, the sync stages are
        /// skipped and the run goes straight to Finished.
        /// </summary>
        public void ProcessActiveDirectories(Settings settings)
        {
            Program.Logger.Info("Processing Active Directory");
            string customerID = null;

            // With a relay e-mail, the customer ID comes from Relay.Challenge using the stored
            // credentials. Otherwise it comes from settings.CustomerID, which Settings.Load may
            // have replaced with the command-line value.
            if (settings.RelayEmail != null && settings.RelayEmail != "")
            {
                Relay relay = new Relay();
                try
                {
                    var response = relay.Challenge(settings.RelayCustomerID, settings.RelayEmail, settings.RelayPassword);
                    customerID = response.CustomerID;
                }
                catch (Exception ex)
                {
                    // The log line names the e-mail, while Status.Error carries only the exception
                    // text.
                    string message = string.Format(Program.UserAuthFailed, settings.RelayEmail, ex.Message);
                    Program.Logger.Error(message);
                    Status.Operation = WorkerOperation.Error;
                    Status.Error = ex.Message;
                    if (Progress != null)
                    {
                        Progress(Status);
                    }
                    return;
                }
                Program.Logger.Info(string.Format(Program.UserAuthSuccess, customerID));
            }
            else
            {
                customerID = settings.CustomerID;
                if (customerID == null || customerID.Length == 0)
                {
                    string message = "Failed to get valid customer ID from config";
                    Program.Logger.Error(message);
                    Status.Operation = WorkerOperation.Error;
                    Status.Error = message;
                    if (Progress != null)
                    {
                        Progress(Status);
                    }
                    return;
                }
                Program.Logger.Info(string.Format("Using customer ID {0} from config", customerID));
            }

            if (Control.IsStop())
            {
                Program.Logger.Info("Interrupted by stop control");
                return;
            }

            // Reported once before extraction, with whatever Operation the status holds at this
            // point.
            if (Progress != null)
            {
                Progress(Status);
            }

            Directory directory = settings.Directory;

            if (!Program.Args.NoSync && directory.Address != null && directory.Address != "")
            {
                // One cache is filled by the extractor, written as Extract.json when requested,
                // handed to the transformer, and then written as the directory file.
                DirectoryCache cache = new DirectoryCache();
                Program.Logger.Info("Extracting Active Directory");
                DirectoryExtractor extractor = new DirectoryExtractor(settings, cache);
                extractor.Control = Control;
                // While Extract runs, extractor callbacks update the counts and Operation through
                // OnExtractorProgress.
                extractor.Progress += OnExtractorProgress;
                try
                {
                    extractor.Extract();
                }
                catch (Exception e)
                {
                    Status.Operation = WorkerOperation.Error;
                    Status.Error = e.Message;
                    if (Progress != null)
                    {
                        Progress(Status);
                    }
                    return;
                }

                if (Control.IsStop())
                {
                    Program.Logger.Info("Interrupted by stop control");
                    return;
                }

                // The optional Extract.json dump captures the cache before transformation.
                if (Program.Args.WriteExtract)
                {
                    string filename = Path.Combine(Program.ActiveDirectoryPath, "Extract.json");
                    Program.Logger.Info("Writing Active Directory extract file {0}", filename);
                    try
                    {
                        using (FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                        {
                            using (RelayWriter writer = new RelayWriter(stream))
                            {
                                writer.PrependDomain = settings.PrependDomain;
                                writer.MapUPN = settings.MapUPN;
                                writer.UPNEmailFallback = settings.UPNEmailFallback;
                                writer.WriteCache(settings.CustomerID, settings.RelayEmail, settings.Directory, cache);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Program.Logger.Error("Failed to write Active Directory extract file {0}: {1}", filename, e.Message);
                        Status.Operation = WorkerOperation.Error;
                        Status.Error = e.Message;
                        if (Progress != null)
                        {
                            Progress(Status);
                        }
                        return;
                    }
                }

                Program.Logger.Info("Transforming Active Directory");
                DirectoryTransformer transformer = new DirectoryTransformer(cache);
                // Filters of type OU go to the transformer's OU list, and every other filter type
                // is treated as a group.
                foreach (Filter f in directory.Filters)
                {
                    if (f.Type == FilterType.OU)
                    {
                        transformer.OUs.Add(f.DN);
                    }
                    else
                    {
                        transformer.Groups.Add(f.DN);
                    }
                }
                transformer.TrimOUs = true;
                transformer.TrimUsers = true;
                transformer.TrimGroups = true;
                transformer.Control = Control;
                try
                {
                    transformer.Transform();
                }
                catch (Exception e)
                {
                    Status.Operation = WorkerOperation.Error;
                    Status.Error = e.Message;
                    if (Progress != null)
                    {
                        Progress(Status);
                    }
                    return;
                }

                if (Control.IsStop())
                {
                    Program.Logger.Info("Interrupted by stop control");
                    return;
                }

                // The directory file is written to a fixed name under ActiveDirectoryPath, and
                // FileMode.Create truncates it on each run.
                string directoryFilename = Path.Combine(Program.ActiveDirectoryPath, Program.DirectoryFilename);
                Program.Logger.Info("Writing Active Directory file " + directoryFilename);
                try
                {
                    using (FileStream stream = new FileStream(directoryFilename, FileMode.Create, FileAccess.Write))
                    {
                        using (RelayWriter writer = new RelayWriter(stream))
                        {
                            writer.PrependDomain = settings.PrependDomain;
                            writer.MapUPN = settings.MapUPN;
                            writer.UPNEmailFallback = settings.UPNEmailFallback;
                            writer.WriteCache(customerID, settings.RelayEmail, settings.Directory, cache);
                        }
                    }
                }
                catch (Exception e)
                {
                    Program.Logger.Error("Failed to write Active Directory file {0}: {1}", directoryFilename, e.Message);
                    Status.Operation = WorkerOperation.Error;
                    Status.Error = e.Message;
                    if (Progress != null)
                    {
                        Progress(Status);
                    }
                    return;
                }

                if (Control.IsStop())
                {
                    Program.Logger.Info("Interrupted by stop control");
                    return;
                }

                // With NoUpload, the file is still written and the run still ends as Finished.
                if (!Program.Args.NoUpload)
                {
                    Status.Operation = WorkerOperation.Uploading;
                    if (Progress != null)
                    {
                        Progress(Status);
                    }
                    try
                    {
                        UploadActiveDirectoryFile(customerID, directoryFilename);
                    }
                    catch (Exception)
                    {
                        // UploadActiveDirectoryFile has already logged the cause, so Status only
                        // gets a fixed message.
                        Status.Operation = WorkerOperation.Error;
                        Status.Error = "Failed to upload Active Directory file";
                        if (Progress != null)
                        {
                            Progress(Status);
                        }
                        return;
                    }
                }
            }
            Program.Logger.Info("Finished processing Active Directory");
            Status.Operation = WorkerOperation.Finished;
            if (Progress != null)
            {
                Progress(Status);
            }
        }

        /// <summary>
        /// Handles extractor progress. Counts are always copied, and codes 1 to 4 select the
        /// querying phase. Any other code leaves Operation as it was but still triggers a report.
        /// </summary>
        private void OnExtractorProgress(int status, int ous, int users, int groups)
        {
            Status.OUCount = ous;
            Status.UserCount = users;
            Status.GroupCount = groups;
            switch (status)
            {
                case 1:
                    Status.Operation = WorkerOperation.QueryingInfo;
                    break;
                case 2:
                    Status.Operation = WorkerOperation.QueryingOUs;
                    break;
                case 3:
                    Status.Operation = WorkerOperation.QueryingUsers;
                    break;
                case 4:
                    Status.Operation = WorkerOperation.QueryingGroups;
                    break;
            }
            if (Progress != null)
            {
                Progress(Status);
            }
        }
    }
}

// The automation services of the server stand-in, written from the calls of the job sender (088
// EltenoServerJobExecutor): a job posted to "/elteno/rest/as/job/start?path=..." (or
// "start-library"), its status ("status/{id}") and its abort ("abort/{id}/{reason}"), each
// answered with a job status as JSON. The stand-in records every job it is sent (its path and
// content) and runs none, as no automation services run here: a started job is queued, asked for
// later it has failed with a message saying so, and an aborted one is canceled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace EltenoServer
{
	public sealed partial class StandInServer
	{
		private const string JobsPath = "/elteno/rest/as/job/";
		private readonly List<Job> jobs = new List<Job>();

		/// <summary>A job posted to the stand-in.</summary>
		public sealed class Job
		{
			internal Job(string id, string path, string content, bool fromLibrary)
			{
				Id = id;
				Path = path;
				Content = content;
				FromLibrary = fromLibrary;
			}

			/// <summary>The id the stand-in gave the job.</summary>
			public string Id { get; }

			/// <summary>The job's path (of the job file, or in the library).</summary>
			public string Path { get; }

			/// <summary>The job file's content (empty for a library job).</summary>
			public string Content { get; }

			/// <summary>True when the job was started from the library.</summary>
			public bool FromLibrary { get; }
		}

		/// <summary>The jobs posted to the stand-in by signed-in users, in the order they came.</summary>
		public IList<Job> Jobs
		{
			get { lock (jobs) return jobs.ToArray(); }
		}

		/// <summary>
		/// Answers the automation services' job calls; false for any other path.
		/// </summary>
		private bool AnswerJobs(HttpListenerContext context, string path)
		{
			if (!path.StartsWith(JobsPath, StringComparison.Ordinal))
				return false;
			if (!Authorized(context))
				return true;
			string call = path.Substring(JobsPath.Length);
			string[] parts = call.Split('/');
			if ((call == "start" || call == "start-library") && context.Request.HttpMethod == "POST")
			{
				string content;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					content = reader.ReadToEnd();
				var job = new Job(Guid.NewGuid().ToString("N"), context.Request.QueryString["path"], content, call == "start-library");
				lock (jobs)
					jobs.Add(job);
				SendStatus(context, "Queued", job.Id, "Job " + job.Path + " is queued at the EltenoServer stand-in.");
			}
			else if (parts.Length >= 2 && (parts[0] == "status" || parts[0] == "abort"))
			{
				bool known;
				lock (jobs)
					known = jobs.Exists(job => job.Id == parts[1]);
				if (!known)
					SendStatus(context, "Missing", parts[1], "No such job.");
				else if (parts[0] == "abort")
					SendStatus(context, "Canceled", parts[1], parts.Length > 2 ? Uri.UnescapeDataString(parts[2]) : string.Empty);
				else
					SendStatus(context, "Failed", parts[1], "The EltenoServer stand-in records jobs and runs none.");
			}
			else
			{
				Send(context, 404, "text/plain", "Not found");
			}
			return true;
		}

		private static void SendStatus(HttpListenerContext context, string statusCode, string jobId, string message)
		{
			Send(context, 200, "application/json; charset=utf-8",
				"{\"StatusCode\":\"" + statusCode + "\",\"Message\":\"" + JsonText(message) + "\",\"JobId\":\"" + JsonText(jobId) + "\"}");
		}

		private static string JsonText(string text)
		{
			var json = new StringBuilder();
			foreach (char c in text)
				json.Append(c == '"' || c == '\\' || c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString());
			return json.ToString();
		}
	}
}

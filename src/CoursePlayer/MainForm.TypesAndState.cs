/*
 * Nested types and shared static state of the main window. DownloadHandler lets the embedded
 * Chromium browser download anything: it asks the user for a save path, hands that path back to
 * the browser, and then reports progress through mainForm.UpdateProgress and the end result in a
 * message box. DataItem, ResponseData, Item and FilePath are plain property bags whose shapes suit
 * JSON deserialization. The public static fields hold login and course state that every form in
 * the process reads and writes.
 */
using AxWMPLib;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using PdfiumViewer;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ZXing;
using ZXing.QrCode;

namespace CoursePlayer
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// 下载文件的类
		/// </summary>
		public class DownloadHandler : IDownloadHandler
		{
			private MainForm mainForm;

			// 构造函数，传入MainForm对象
			public DownloadHandler(MainForm mainForm)
			{
				this.mainForm = mainForm;
			}

			/// <summary>
			/// Returns true for every URL and request method, so this handler never refuses a
			/// download.
			/// </summary>
			public bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
			{
				return true;
			}

			public void OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem,
				IBeforeDownloadCallback callback)
			{
				string filePath = downloadItem.SuggestedFileName;

				SaveFileDialog s = new SaveFileDialog();
				s.FileName = filePath;
				s.Filter = GlobalResource.GetString("所有文件 (*.*)|*.*");
				// If the dialog is cancelled, Continue is never called, and CefSharp then cancels
				// the download.
				if (s.ShowDialog() == DialogResult.OK)
				{
					filePath = s.FileName;

					try
					{
						//由浏览器继续下载，进度和结果通过OnDownloadUpdated通知
						callback.Continue(filePath, false);
					}
					catch (Exception ex)
					{
						System.Windows.Forms.MessageBox.Show(GlobalResource.GetString("下载文件时出错：") + ex.Message);
					}
				}
			}

			public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem,
				IDownloadItemCallback callback)
			{
				// In-progress updates return early, so the completion checks below run only on the
				// final notifications. CEF reports PercentComplete as -1 when the total size is
				// unknown, so UpdateProgress can receive -1.
				if (downloadItem.IsInProgress)
				{
					int percentComplete = downloadItem.PercentComplete;
					mainForm.UpdateProgress(percentComplete);
					return;
				}

				if (downloadItem.IsComplete)
				{
					// The item callback is released only once the download has completed, after
					// which no further control of the download is needed.
					callback.Dispose();

					MessageBox.Show(GlobalResource.GetString("下载完毕！"), GlobalResource.GetString("提示"));
				}
				else if (downloadItem.IsInterrupted)
				{
					MessageBox.Show(GlobalResource.GetString("下载出错：") + downloadItem.SuggestedFileName, GlobalResource.GetString("提示"));
				}
			}
		}

		public class DataItem
		{
			public int Id { get; set; }
			public string VersionNum { get; set; }
			public DateTime ReleaseDate { get; set; }
		}

		public class ResponseData
		{
			public string Ret { get; set; }
			public DataItem[] Data { get; set; }
		}

		public class Item
		{
			public string FilePath { get; set; }
		}

		public class FilePath
		{
			public string Path { get; set; }
		}

		/// <summary>
		/// These static fields are shared across all forms and instances. The strings start empty,
		/// IsAccess and IsOffline start false, and CA starts as "1".
		/// </summary>
		public static string ACCOUNT = "";
		public static string PASSWORD = "";
		public static string COSNUM = "";
		public static string STAFFID = "";
		public static string STAFFNAME = "";
		public static ArrayList CourseNumList = new ArrayList();

		public static bool IsAccess = false; //是否登录成功
		public static bool IsOffline = false; //脱机运行
		public static string CurriculumName = ""; //课程名
		public static string AppTempFolder = ""; //临时目录
		public static string MyBeeclassCourseFolder = ""; //我的讲堂课程目录
		public static string CA = "1"; //判断是上课授课还是备课授课
		public static string CourseNum = "";
		public static string QrCode = "";
	}
}

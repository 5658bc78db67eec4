/*
 * Builds the course and activity browser of the main form. comboBox1 picks a course, comboBox2 a
 * type, and comboBox3 a year or the no-date entry, while the field CA switches between course
 * content and activities. Each selection handler clears the desktop, reloads the type list through
 * getCategory when course, mode or year changed, and then rebuilds treeView2 through getCurriculum
 * or getActivity. getActivity asks the server for activities, their files and their
 * observation-record entries, and greys out files that have no cached copy in
 * MyBeeclassCourseFolder. The type list must be loaded before getActivity, which reads comboBox2's
 * DataSource and selected value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing.Printing;
using AxWMPLib;
using WMPLib;
using System.Reflection;
using System.Resources;
using System.Security.Policy;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace CoursePlayer
{
	public partial class MainForm : Form
	{
		#region 课程和活动界面相关函数

		//获取当前课程的活动列表
		private void getActivity()
		{
			// 显示等待提示
			LoadingProgress lp = new LoadingProgress(GlobalResource.GetString("正在刷新列表，请稍候...")) { StartPosition = FormStartPosition.Manual};
			// Centers the wait dialog over webBrowser1 in form coordinates; StartPosition Manual
			// is set above so this Location is honoured.
			lp.Location = new Point(webBrowser1.Left + (webBrowser1.Width - lp.Width) / 2, webBrowser1.Top + (webBrowser1.Height - lp.Height) / 2);
			lp.TopMost = true;
			lp.ShowInTaskbar = false; // 确保它不会出现在任务栏中

			// Show is non-modal, so loading continues on this thread; Refresh paints the dialog at
			// once, because the blocking HTTP calls below keep the message loop from painting it.
			lp.Show();
			lp.Refresh();

			try
			{
				// The tree is emptied first, so every path below ends with either activity nodes
				// or a single "no activity" node.
				treeView2.Nodes.Clear();
				treeView2.ShowNodeToolTips = true;
				string courseId = comboBox1.SelectedValue.ToString();
				string courseName = comboBox1.Text;

				// A null DataSource means getCategory found no types and cleared comboBox2, so
				// there is nothing to query and the placeholder node is shown.
				if (comboBox2.DataSource != null)
				{
					string category = comboBox2.SelectedValue.ToString();    // 考核类型 typeID
					string dateFrom = "";
					string dateTo = "";
					string year = "";
					bool NoActivity;

					// Any entry other than the no-date one is a year, so activities are fetched
					// month by month and grouped under month nodes, one request per month.
					if (comboBox3.Text != GlobalResource.GetString("日期不挂钩"))
					{
						year = comboBox3.Text;
						// Stays true only if all twelve monthly queries come back empty.
						NoActivity = true;

						for (int i = 1; i <= 12; i++)
						{
							DateTime date = new DateTime(Convert.ToInt32(year), i, 1);
							// First of the next month minus one day gives the last day, so for
							// February of a leap year dateTo is the 29th and each request covers
							// the whole month.
							DateTime lastDayOfMonth = date.AddMonths(1).AddDays(-1);

							dateFrom = date.ToString("yyyy-MM-dd");
							dateTo = lastDayOfMonth.ToString("yyyy-MM-dd");

							string url = "http://portal.example/COSCLASS/ClassRoom/" + @"CosClass.aspx?method=" +
							 "getCalendarByCourseID" + @"&courseID=" + courseId + @"&dateFrom=" + dateFrom + @"&dateTo=" + dateTo +
							 @"&courseMode=2" + @"&reviewStatus=1" + @"&type=ACTIVITY" + @"&typeID=" + category;

							string calendar = ToolFunctions.CreateGetHttpResponse(url);
							JObject calendarJson = JObject.Parse(calendar);

							// Months without activities get no node at all.
							if (calendarJson["data"].Count() > 0)
							{
								// 创建每个月的节点
								string month = year + string.Format("-{0:D2}", i);
								TreeNode monthNode = new TreeNode(month);
								monthNode.Tag = "category";
								monthNode.ImageIndex = CommonConst.ICON_COMPUTER;
								monthNode.SelectedImageIndex = CommonConst.ICON_COMPUTER;
								monthNode.ToolTipText = month;
								treeView2.Nodes.Add(monthNode);

								NoActivity = false;
								for (int j = 0; j < calendarJson["data"].Count(); j++)
								{
									// 获取活动信息
									JObject singleCalendar = JObject.Parse(calendarJson["data"][j].ToString());

									string ActivityName = singleCalendar["CalendarName"].ToString();
									string calendarId = singleCalendar["ID"].ToString();
									// Number of observation targets; a positive count adds an
									// observation-record node after the activity's files.
									int TargetSettingsNum = Convert.ToInt32(singleCalendar["TargetSettingNum"]);

									// 创建活动节点
									TreeNode child = new TreeNode(ActivityName);
									child.Tag = "category";
									child.ImageIndex = CommonConst.ICON_FOLDER;
									child.SelectedImageIndex = CommonConst.ICON_FOLDER;
									child.ToolTipText = ActivityName;
									monthNode.Nodes.Add(child);

									//读取该活动的资源文件
									string TargetsSettingManageCalendar = GlobalResource.GetString("ADT观察记录");

									TreeNode tn1 = null;
									TreeNode tn2 = null;

									// 调用getCourseFiles接口查询活动文件
									JObject files = JObject.Parse(ToolFunctions.CreateGetHttpResponse("http://portal.example/COSCLASS/ClassRoom/CosClass.aspx?" +
														@"method=getCourseFiles" + @"&courseID=" + courseId + @"&calendarID=" + calendarId));

									// One node per file returned for the activity, tagged with
									// CoursewareNodeData that holds its path and type.
									for (int k = 0; k < files["data"].Count(); k++)
									{
										JObject singleFile = JObject.Parse(files["data"][k].ToString());

										string FileName = singleFile["FileName"].ToString();
										string path = singleFile["Path"].ToString();
										string type = singleFile["Type"].ToString();

										tn2 = new TreeNode(FileName);
										CoursewareNodeData coursewareNodeData = new CoursewareNodeData { File = path, Type = type, PicListFiles = "" };
										tn2.Tag = coursewareNodeData;

										//解析piclist格式的json
										if (ToolFunctions.IsValidJson(path))
										{
											// A Path that parses as JSON holds a list of file
											// paths. With more than one entry the node becomes a
											// "piclist" whose paths are joined with '|' and whose
											// File is empty; with one entry the JSON text stays as
											// File and the type is unchanged.
											List<FilePath> filePaths = JsonConvert.DeserializeObject<List<FilePath>>(coursewareNodeData.File);

											string[] PicListPaths = new string[filePaths.Count];

											if (filePaths.Count > 1)
											{
												for (int p = 0; p < filePaths.Count; p++)
												{
													PicListPaths[p] = filePaths[p].Path;
												}
												path = "";
												type = "piclist";
												string PicListFiles = string.Join("|", PicListPaths);
												coursewareNodeData = new CoursewareNodeData { File = path, Type = type, PicListFiles = PicListFiles };
												tn2.Tag = coursewareNodeData;
											}
										}



										//按文件类型显示图标
										if (type == "ChapterFile")
										{
											// The extension is the text after the last dot, e.g.
											// "a/b.mp4" gives "mp4"; a path with no dot yields the
											// whole path.
											string extensionV = path.Split('.')[path.Split('.').Length - 1];
											tn2.ImageIndex = getIconIndexByFileType(extensionV);
											tn2.SelectedImageIndex = getIconIndexByFileType(extensionV);
										}
										else
										{
											tn2.ImageIndex = getIconIndexByFileType(type);
											tn2.SelectedImageIndex = getIconIndexByFileType(type);
										}

										//不是文件证书或web，判断是否已下载
										if (tn2.ImageIndex != CommonConst.ICON_TXT && tn2.ImageIndex != CommonConst.ICON_URL)
										{
											string pathV = path;
											// A picture list is checked by its first path, a
											// single picture by the first http or https URL found
											// in its path text; any other item uses its path as
											// is.
											if (tn2.ImageIndex == CommonConst.ICON_PICLIST)
											{
												pathV = coursewareNodeData.PicListFiles.Split('|')[0];

											}
											else
											if (tn2.ImageIndex == CommonConst.ICON_PIC)
											{
												string pattern = @"(http[s]?://[^\s\""]+)";
												Match match = Regex.Match(path, pattern);

												if (match.Success)
												{
													pathV = match.Value;
												}
											}

											// Cached files are named by the MD5 of that path plus
											// ".tmp", or plus "_encrypt.tmp" for the encrypted
											// form; when neither exists the node is drawn light
											// grey as not yet downloaded.
											string md5Name = ToolFunctions.CalculateMD5(pathV);

											string targetFilePath = Path.Combine(MyBeeclassCourseFolder, md5Name + ".tmp");
											string targetFilePathEncrypt = Path.Combine(MyBeeclassCourseFolder , md5Name + "_encrypt" + ".tmp");
											if (!File.Exists(targetFilePath) && !File.Exists(targetFilePathEncrypt))
											{
												tn2.ForeColor = Color.LightGray;
											}
										}


										child.Nodes.Add(tn2);

									}

									// The observation-record node carries the course and calendar
									// IDs and a "course-activity" name instead of file data.
									if (TargetSettingsNum > 0)
									{
										tn1 = new TreeNode(TargetsSettingManageCalendar);
										NodeData nodeData = new NodeData { CourseId = courseId, CalendarId = calendarId, CourseName = courseName + "-" + ActivityName };
										tn1.Tag = nodeData;

										tn1.ImageIndex = CommonConst.ICON_ADTQRCODE;
										tn1.SelectedImageIndex = CommonConst.ICON_ADTQRCODE;
										child.Nodes.Add(tn1);
									}

								}

							}



						}//end of for i
						// Reached only in year mode; adds the placeholder when none of the twelve
						// months had activities.
						if (NoActivity)
						{
							TreeNode NodeNoActivity = new TreeNode(GlobalResource.GetString("没有活动"));
							NodeNoActivity.ImageIndex = CommonConst.ICON_EXCLAMATION;
							NodeNoActivity.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
							treeView2.Nodes.Add(NodeNoActivity);
						}
					}
					else
					{
						dateFrom = "";
						dateTo = "";

						// Without a year the dates stay empty and a single request with fromWF=1
						// returns all activities, which are listed as top-level nodes without
						// month grouping.
						string url = $"http://portal.example/COSCLASS/ClassRoom/CosClass.aspx?method=getCalendarByCourseID&courseID={courseId}&dateFrom={dateFrom}&dateTo={dateTo}&courseMode=2&reviewStatus=1&type=ACTIVITY&typeID={category}&fromWF=1";
						string calendar = ToolFunctions.CreateGetHttpResponse(url);
						JObject calendarJson = JObject.Parse(calendar);

						if (calendarJson["data"].Count() > 0)
						{
							for (int j = 0; j < calendarJson["data"].Count(); j++)
							{
								// 获取活动信息
								JObject singleCalendar = JObject.Parse(calendarJson["data"][j].ToString());

								string ActivityName = singleCalendar["CalendarName"].ToString();
								string calendarId = singleCalendar["ID"].ToString();
								int TargetSettingsNum = Convert.ToInt32(singleCalendar["TargetSettingNum"]);

								// 创建活动节点
								TreeNode child = new TreeNode(ActivityName);
								// Unlike the month branch, these activity nodes get no Tag.
								child.ImageIndex = CommonConst.ICON_FOLDER;
								child.SelectedImageIndex = CommonConst.ICON_FOLDER;
								child.ToolTipText = ActivityName;
								treeView2.Nodes.Add(child);

								//读取该活动的资源文件
								string TargetsSettingManageCalendar = GlobalResource.GetString("ADT观察记录");

								TreeNode tn1 = null;
								TreeNode tn2 = null;

								// 调用getCourseFiles接口查询活动文件
								JObject files = JObject.Parse(ToolFunctions.CreateGetHttpResponse("http://portal.example/COSCLASS/ClassRoom/CosClass.aspx?" +
													@"method=getCourseFiles" + @"&courseID=" + courseId + @"&calendarID=" + calendarId));

								for (int k = 0; k < files["data"].Count(); k++)
								{
									JObject singleFile = JObject.Parse(files["data"][k].ToString());

									string FileName = singleFile["FileName"].ToString();
									string path = singleFile["Path"].ToString();
									string type = singleFile["Type"].ToString();

									tn2 = new TreeNode(FileName);
									CoursewareNodeData coursewareNodeData = new CoursewareNodeData { File = path, Type = type, PicListFiles = "" };
									// getPicListNodeData takes path and type by ref, so the icon
									// and cache checks below use whatever values it leaves in
									// them.
									coursewareNodeData = getPicListNodeData(coursewareNodeData, ref path, ref type);
									tn2.Tag = coursewareNodeData;

									//按文件类型显示图标
									if (type == "ChapterFile")
									{
										//从path中截取文件后缀
										string extension = path.Split('.')[path.Split('.').Length - 1];


										tn2.ImageIndex = getIconIndexByFileType(extension);
										tn2.SelectedImageIndex = getIconIndexByFileType(extension);
									}
									else
									{
										tn2.ImageIndex = getIconIndexByFileType(type);
										tn2.SelectedImageIndex = getIconIndexByFileType(type);
									}

									//不是文件证书或web，判断是否已下载
									if (tn2.ImageIndex != CommonConst.ICON_TXT && tn2.ImageIndex != CommonConst.ICON_URL)
									{
										string pathV = path;
										if (tn2.ImageIndex == CommonConst.ICON_PICLIST)
										{
											pathV = coursewareNodeData.PicListFiles.Split('|')[0];

										}
										else
										if (tn2.ImageIndex == CommonConst.ICON_PIC)
										{
											//path中截取URL
											string pattern = @"(http[s]?://[^\s\""]+)";
											Match match = Regex.Match(path, pattern);

											if (match.Success)
											{
												pathV = match.Value;
											}
										}

										string md5Name = ToolFunctions.CalculateMD5(pathV);

										string targetFilePath = Path.Combine(MyBeeclassCourseFolder, md5Name + ".tmp");
										string targetFilePathEncrypt = Path.Combine(MyBeeclassCourseFolder, md5Name + "_encrypt" + ".tmp");

										if (!File.Exists(targetFilePath) && !File.Exists(targetFilePathEncrypt))
										{
											tn2.ForeColor = Color.LightGray;
										}
									}

									child.Nodes.Add(tn2);

								}

								if (TargetSettingsNum > 0)
								{
									tn1 = new TreeNode(TargetsSettingManageCalendar);
									NodeData nodeData = new NodeData { CourseId = courseId, CalendarId = calendarId, CourseName = courseName + "-" + ActivityName };
									tn1.Tag = nodeData;

									tn1.ImageIndex = CommonConst.ICON_ADTQRCODE;
									tn1.SelectedImageIndex = CommonConst.ICON_ADTQRCODE;
									child.Nodes.Add(tn1);
								}

							}

						}
						else
						{
							TreeNode NodeNoActivity = new TreeNode(GlobalResource.GetString("没有活动"));
							NodeNoActivity.ImageIndex = CommonConst.ICON_EXCLAMATION;
							NodeNoActivity.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
							treeView2.Nodes.Add(NodeNoActivity);
						}

					}




				}
				else
				{
					TreeNode NodeNoActivity = new TreeNode(GlobalResource.GetString("没有活动"));
					NodeNoActivity.ImageIndex = CommonConst.ICON_EXCLAMATION;
					NodeNoActivity.SelectedImageIndex = CommonConst.ICON_EXCLAMATION;
					treeView2.Nodes.Add(NodeNoActivity);
				}
			}
			catch (Exception)
			{
				// A failure in any request, JSON parse or year conversion lands here; nodes added
				// before the failure stay in the tree.
				MessageBox.Show(GlobalResource.GetString("无法连接服务器，请检查网络！"), GlobalResource.GetString("提示"));
			}

			// Runs after the catch as well, so the wait dialog closes whether or not loading
			// succeeded.
			lp.Close();

			// Only a tree whose first node passes IsValidYearMonth is expanded, which is the month
			// grouping built in year mode; flat lists and the placeholder stay collapsed.
			if (treeView2.Nodes.Count > 0 && IsValidYearMonth(treeView2.Nodes[0].Text))
			{
				// 展开所有节点到第二层
				ExpandToSecondLevel();
			}

		}


		// 初始化comboBox3	
		private void initComboBox3()
		{
			// Entry 0 is the no-date option, which setComboBox3DefaultValue falls back to.
			comboBox3.Items.Add(GlobalResource.GetString("日期不挂钩"));
			int currentYear = DateTime.Now.Year;
			// Adds the three previous years and then the current and next year, all as four-digit
			// text, so year Y gives Y-3 through Y+1 after the no-date entry.
			for (int year = 3; year >= 1; year--)
			{
				comboBox3.Items.Add(string.Format("{0:D4}", currentYear - year));
			}
			comboBox3.Items.Add(string.Format("{0:D4}", currentYear));
			comboBox3.Items.Add(string.Format("{0:D4}", currentYear + 1));

			setComboBox3DefaultValue();
		}

		// 设置comboBox3的初始值为当前年
		private void setComboBox3DefaultValue()
		{
			int currentYear = DateTime.Now.Year;

			// Matches the current year by its text, which equals the D4-formatted entry for any
			// four-digit year.
			if (comboBox3.Items.Count > 0 && comboBox3.Items.Contains(currentYear.ToString()))
			{
				comboBox3.SelectedItem = currentYear.ToString();

				// If the tree loaded for the current year is not grouped by month (a flat list or
				// the "no activity" placeholder), the selection moves to the no-date entry.
				if (treeView2.Nodes.Count > 0 && !IsValidYearMonth(treeView2.Nodes[0].Text))
				{
					comboBox3.SelectedIndex = 0;
				}
			}
		}

		//获取课程考核类型
		private void getCategory()
		{
			string courseId = comboBox1.SelectedValue.ToString();
			string yearText = comboBox3.Text;
			string isLinkDate = "";
			// isLinkDate is "0" for the no-date entry and "1" for a year.
			if (yearText == GlobalResource.GetString("日期不挂钩"))
			{
				isLinkDate = "0";
			}
			else
			{
				isLinkDate = "1";
			}

			string calendarType = "";
			// CA "0" is course mode; any other value asks for activity types, with isLinkDate
			// forced to "0" whatever year is selected.
			if (CA == "0")
			{
				calendarType = "CalendarType";
			}
			else
			{
				calendarType = "ActivityType";
				isLinkDate = "0";        // 活动模式下日期始终为空
			}

			try
			{
				// 发送请求获取考核类型数据
				string response = ToolFunctions.CreateGetHttpResponse(
					$"http://portal.example/COSCLASS/ClassRoom/CosClass.aspx?method=getCalendarType&cosNum=&createStaff=&type={calendarType}&isLinkDate={isLinkDate}&courseID={courseId}"
				);

				// An empty response returns early and leaves comboBox2 and its data as they were.
				if (string.IsNullOrEmpty(response))
				{
					// 处理空响应的情况
					return;
				}

				List<TypeInfo> calendarTypes = JsonConvert.DeserializeObject<List<TypeInfo>>(response);

				// With no types, comboBox2 is hidden, comboBox3 is widened to fill its space, and
				// the DataSource is cleared, which getActivity treats as "no activity".
				if (calendarTypes == null || calendarTypes.Count == 0)
				{
					comboBox2.Visible = false;
					comboBox3.Width = 163;
					comboBox2.DataSource = null;
					return;
				}

				comboBox2.Visible = true;
				// With types, comboBox3 shrinks back to share the row with comboBox2.
				comboBox3.Width = 85;

				// 准备绑定到 comboBox2 的数据
				var comboBoxItems = new List<KeyValuePair<string, string>>();

				foreach (var type in calendarTypes)
				{
					// TypeId becomes the Key, read back as SelectedValue and sent as typeID by
					// getActivity, and TypeName becomes the displayed Value.
					comboBoxItems.Add(new KeyValuePair<string, string>(type.TypeId.ToString(), type.TypeName));
				}

				// 将数据绑定到 comboBox2
				comboBox2.DataSource = comboBoxItems;
				comboBox2.DisplayMember = "Value";
				comboBox2.ValueMember = "Key";
			}
			catch (Exception ex)
			{
				// 捕获并显示任何异常信息
				Console.WriteLine($"Error: {ex.Message}");
			}
		}


		//选择课程
		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
		{

			// Clears the desktop before the tree is reloaded for the new course.
			InitializeDesktop(false, false, false, false, false, false);

			// getCategory runs first in both modes, because getActivity reads comboBox2's new
			// data; a CA value other than "0" or "1" reloads nothing.
			if (CA == "0")
			{
				//取得考核类型
				getCategory();

				//取得课程内容
				getCurriculum();
			}
			else
				if (CA == "1")
			{
				//取得活动类型
				getCategory();

				//读取活动
				getActivity();
			}

			// Reselects the current year, or the no-date entry when the tree just loaded is not
			// grouped by month.
			setComboBox3DefaultValue();
		}


		//课程Id信息
		private void btnNormeroInfo_Click(object sender, EventArgs e)
		{
			if (comboBox1.SelectedItem == null) return;

			string weChatUrl = "";
			// CourseNum is a form field; it is updated only when the selected item is a
			// CourseInfo, otherwise the dialog gets the value it last held.
			if (comboBox1.SelectedItem is CourseInfo selectedItem)
			{
				CourseNum = selectedItem.CourseNum;

				// 调用接口获取QRCode URL
				string qrCodeResponse = ToolFunctions.CreateGetHttpResponse(
					"https://schoolapi.portal.example/train-web-api/QRCodeMessage/getQRURL?courseID=" + selectedItem.ID
				);
				// A response that is not JSON or lacks "url" shows the network message and leaves
				// the URL empty; the dialog still opens.
				try
				{
					JObject qrCodeJson = JObject.Parse(qrCodeResponse);
					weChatUrl = qrCodeJson["url"].ToString();
				}
				catch (Exception)
				{
					MessageBox.Show(GlobalResource.GetString("无法连接服务器，请检查网络！"), GlobalResource.GetString("提示"));
				}
			}


			// Create Dialog and display ID information.
			var normeroInfo = new NormeroInfo(comboBox1.Text, CourseNum, weChatUrl) { StartPosition = FormStartPosition.CenterScreen };

			// Modal, so this handler returns only after the dialog closes.
			normeroInfo.ShowDialog();
		}


		#endregion

		#region 切换模式

		//单击课程按钮
		private void btnCourse_Click(object sender, EventArgs e)
		{
			InitializeDesktop(false, false, false, false, false, false);


			// The highlighted button marks the current mode.
			btnCourse.BackColor = Color.LightBlue;
			btnActivity.BackColor = SystemColors.Control;

			// CA is the mode flag read by getCategory and every selection handler, so it is set
			// before getCategory to request course types.
			CA = "0";

			getCategory();

			//取得课程内容
			getCurriculum();

			setComboBox3DefaultValue();

		}

		//单击活动按钮
		private void btnActivity_Click(object sender, EventArgs e)
		{
			InitializeDesktop(false, false, false, false, false, false);


			btnCourse.BackColor = SystemColors.Control;
			btnActivity.BackColor = Color.LightBlue;

			// Set before getCategory so activity types are requested and the year is ignored in
			// that request.
			CA = "1";

			//获取考核类型
			getCategory();

			//读取活动
			getActivity();

			setComboBox3DefaultValue();

		}
		#endregion

		private void comboBox3_SelectedIndexChanged(object sender, EventArgs e)
		{
			InitializeDesktop(false, false, false, false, false, false);

			// getCategory is run again because its isLinkDate depends on the year entry; then the
			// tree is reloaded for the current mode.
			getCategory();

			// Unlike comboBox1's handler, any CA value other than "0" loads activities here.
			if (CA == "0")
			{
				getCurriculum();
			}
			else
			{
				getActivity();
			}
		}

		private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the type changed, so the type list is kept and just the tree is reloaded.
			InitializeDesktop(false, false, false, false, false, false);

			if (CA == "0")
			{
				//取得课程内容
				getCurriculum();
			}
			else
			{
				//读取活动
				getActivity();
			}
		}
	}
}

/*
 * Plain data holders for a course and its media items, with no logic beyond constructors and text
 * dumps. Course carries course metadata and keeps a list of Media, and its ToString calls each
 * Media's ToString to build one multi-line report. CourseNodeData and CoursewareNodeData carry
 * same-named subsets of the Course and Media fields, and Item holds a single path.
 */
using System;
using System.Collections.Generic;

namespace CoursePlayer
{
    class Course
    {
        public string CourseId { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Company { get; set; }
        public string Desc { get; set; }
        public string Author { get; set; }
        public string Date { get; set; }
        /// <summary>
        /// The PDF flags are kept as raw strings; nothing here parses them into booleans.
        /// </summary>
        public string PdfEnableSave { get; set; }
        public string PdfEnablePrint { get; set; }
        public string PdfWaterMark { get; set; }
        public string OfficialPage { get; set; }
        public string TeacherPage { get; set; }
        public int A0 { get; set; }
        public int A1 { get; set; }

        /// <summary>
        /// The constructor stores the caller's list reference as-is, and ToString requires it to be
        /// non-null because a foreach over null throws.
        /// </summary>
        public List<Media> MediaList { get; set; }

        public Course(string courseId, string name, string image, string company, string desc, string author, string date, string pdf_enable_save, string pdf_enable_print, string pdf_watermark, string official_page, string teacher_page, int a0, int a1,List<Media> mediaList )
        {
            CourseId = courseId;
            Name = name;
            Image = image;
            Company = company;
            Desc = desc;
            Author = author;
            Date = date;
            PdfEnableSave = pdf_enable_save;
            PdfEnablePrint = pdf_enable_print;
            PdfWaterMark = pdf_watermark;
            OfficialPage = official_page;
            TeacherPage = teacher_page;
            A0 = a0;
            A1 = a1;
            MediaList = mediaList;
        }
        public override string ToString()
        {
            // Builds the media section by appending each item's dump plus a newline; an empty list
            // leaves it empty, so the output ends right after the Media: header line.
            string strMedia = "";
            foreach (Media m in MediaList)
            {
                strMedia += m.ToString() + "\n";
            }
            return string.Format("CourseId: {0}\nName: {1}\nImage: {2}\nCompany: {3}\nDesc: {4}\nAuthor: {5}\nDate: {6}\nPdfEnableSave: {7}\nPdfEnablePrint: {8}\nPdfWaterMark: {9}\nOfficialPage: {10}\nTeacherPage: {11}\nA0: {12}\nA1: {13}\nMedia:\n{14}",CourseId,Name,Image,Company,Desc,Author,Date,PdfEnableSave,PdfEnablePrint,PdfWaterMark,OfficialPage,TeacherPage,A0,A1,strMedia);
        }
    }



    class Media
    {
        public string Title { get; set; }
        public string Image { get; set; }
        public string File { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string PicListFiles { get; set; }

        /// <summary>
        /// Stores the six values unchanged, and no argument is checked for null.
        /// </summary>
        public Media(string title, string image,string file, string type, string category,string piclistfiles)
        {
            this.Title =title;
            this.Image = image;
            this.File =file;
            this.Type=type;
            this.Category=category;
            this.PicListFiles=piclistfiles;
        }
        public override string ToString()
        {
            return string.Format("Title: {0}\nImage: {1}\nFile: {2}\nType: {3}\nCategory: {4}\nPicListFiles: {5}" ,Title,Image,File,Type,Category,PicListFiles);
        }
    }


    /// <summary>
    /// Carries the course-level PDF and page settings of Course without its descriptive text or
    /// media.
    /// </summary>
    class CourseNodeData
    {
        public string CourseId { get; set; }
        public string PdfEnableSave { get; set; }
        public string PdfEnablePrint { get; set; }
        public string PdfWaterMark { get; set; }
        public string OfficialPage { get; set; }
        public string TeacherPage { get; set; }
    }
    class CoursewareNodeData
    {
        public string File { get; set; }
        public string Type { get; set; }
        public string PicListFiles { get; set; }

    }

    class Item
    {
        public string path { get; set; }
    }
}

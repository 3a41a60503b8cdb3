/*
 * Looks up message text in an XML file by numeric id and the current thread's UI language code.
 * LoadMessages parses the file once into a shared document, and GetMsg queries it, falling back to
 * a "not found" text. Setting LanguageId raises ActiveChanged only once a file has loaded.
 */
using System;
using System.Xml;
using System.Threading;

namespace MDBReportManager
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class XmlLocalizer
	{
		public event EventHandler ActiveChanged;

		private string m_MessageNotFound = "Message({0}) not found !";

		private string m_Language = "";
		private XmlDocument m_Parser = null;

		public XmlLocalizer()
		{    
			m_Language = "";
		}

		public void RaiseActiveChanged()
		{
			if (ActiveChanged != null)
			{
				ActiveChanged(null, EventArgs.Empty);
			}
		}


		public virtual string Language 
		{
			get { return m_Language; }
		}

		public virtual string LanguageId
		{
			get { return m_Language; }
			set	
			{
				if( m_Language != value )
				{
					m_Language = value;

					if( m_Parser != null )
					{
						RaiseActiveChanged();
					}
				}
			}
		}

	
		public bool LoadMessages(string a_MessagesFile, out string a_ErrMsg)
		{
			a_ErrMsg = "";
			try
			{
				// After a successful load, later calls keep the first document, even if they name
				// a different file.
				if( m_Parser == null )
				{
					// Open and parse messages xmlfile
					m_Parser = new XmlDocument();
					m_Parser.XmlResolver = null;
					m_Parser.Load(a_MessagesFile);
				}
			}
			catch(Exception ex)
			{
				// Clearing the parser on failure lets a later call try the load again.
				m_Parser = null;
				a_ErrMsg = ex.Message;
				return false; // return error
			}

			return true;
		}
        
		public string GetMsg(int id)
		{
			string text = String.Format(m_MessageNotFound, id);

			// Default case
			if(id != -1 && m_Parser != null)
			{
				// For id 5 under an English UI culture, this selects //messages/message[@id=5]/en,
				// and only the first match is used.
				XmlNodeList list = m_Parser.SelectNodes("//messages/message[@id=" + id + "]/" + Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);

				if(list.Count == 0)
					text = String.Format(m_MessageNotFound, id);
				else
					text = list.Item(0).InnerText;
			}

			return text;
		}


	}
}

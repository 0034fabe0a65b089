using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Xml;
///Kết nối tới Cơ Sở Dữ Liệu
namespace DAL
{
    public class ConnectDataBase
    {
        SqlConnection conn;
        SqlDataAdapter da;
        DataTable dt;
        string server, database, userName, password, coStatus;
        /// <summary>
        /// Lấy Tên Server Hoặc Set Tên Server Muốn Kết Nối
        /// </summary>
        public string Server
        {
            get { return server; }
            set { server = value; }
        }
        /// <summary>
        /// Gọi DataBse muốn sử dụng hoặc gets tên DataBase
        /// </summary>
        public string Database
        {
            get { return database; }
            set { database = value; }
        }
        /// <summary>
        /// Gets or Sets Tên Đăng Nhập.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }
        /// <summary>
        /// Gets or Sets Mật Khẩu Đăng Nhập.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        public string costatus
        {
            get { return coStatus; }
            set { coStatus = value;}
        }
        /// <summary>
        /// /Khởi Tạo Và Gán Giá Trị Cho Server,Database,Username,Password,<!--AND CONNECT-->
        /// </summary>
        public ConnectDataBase()
        {
            XmlDocument doc = XML.XMLReader("Connection.xml");     // Note you must save this file in .exe folder
            XmlElement configr = doc.DocumentElement;
            // XMLReader returns an empty document when the file cannot be loaded, so the root is
            // null. The object is then left with no settings and no connection.
            if (configr == null) return;
            // Only the exact, case-sensitive text "true" loads the credentials and opens a
            // connection. Any other value stores just costatus, which leaves Server, Database,
            // UserName and Password null.
            if (configr.SelectSingleNode("costatus").InnerText == "true")
            {
                costatus = configr.SelectSingleNode("costatus").InnerText;
                // Each element must exist under the root. A missing one makes SelectSingleNode
                // return null, and reading InnerText then throws.
                Server = configr.SelectSingleNode("servername").InnerText;
                Database = configr.SelectSingleNode("database").InnerText;
                UserName = configr.SelectSingleNode("username").InnerText;
                Password = configr.SelectSingleNode("password").InnerText;
                Connect();
            }
            else
            {
                costatus = configr.SelectSingleNode("costatus").InnerText;
            }

        }
        /// <summary>
        /// Lấy chuỗi kết nối
        /// </summary>
        /// <returns>
        /// Trả về chuỗi kết nối
        /// </returns>
        public SqlConnection GetConnect()
        {
            // An empty user name selects Windows integrated security, e.g. Server ".", Database
            // "H" gives "Data Source=.;Initial Catalog=H;Integrated Security=True". A null user
            // name is not equal to "", so it takes the user/password branch.
            if (UserName != "")
            {
                return (new SqlConnection("Data Source=" + Server + ";" + "Initial Catalog=" + Database + ";" + "User Id=" + UserName + ";" + "Password=" + Password + ";"));
            }
            else
            {
                return (new SqlConnection("Data Source=" + Server + ";" + "Initial Catalog=" + Database + ";" + "Integrated Security=True"));
            }


        }
        /// <summary>
        /// Sử dụng kết nối dữ liệu
        /// </summary>
        public void Connect()
        {
            try
            {
                // Closes the previous connection before replacing it, so repeated calls do not
                // leave the old one open.
                if (conn != null) conn.Close();
                // conn is assigned before Open, so after a failed Open it still holds the new,
                // unopened connection.
                conn = GetConnect();
                conn.Open();
            }
            catch (Exception )
            {
                MessageBox.Show("Không thể kết nối tới Cơ Sở Dữ Liệu !", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Lấy dữ liệu từ bảng trả về datatable
        /// </summary>
        /// <param name="sql">
        /// Câu truy vấn dữ liệu
        /// </param>
        /// <returns></returns>
        public DataTable LayBangSQL(string sql)
        {
            // Fill opens a closed connection and closes it again afterwards. The result is kept in
            // the shared dt field, which GetLastID reads back.
            da = new SqlDataAdapter(sql, conn);
            dt = new DataTable();
            da.Fill(dt);
            return (dt);
        }
        /// <summary>
        /// Thực thi câu lệnh SQL
        /// </summary>
        /// <param name="sql">
        /// Câu lệnh SQL
        /// </param>
        /// <returns>
        /// Trả về True hoặc False
        /// </returns>
        public bool ThucThiSQL(string sql)
        {
            int i = 0;
            SqlCommand cmd;
            try
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                cmd = new SqlCommand(sql, conn);
                i = cmd.ExecuteNonQuery();
                if (conn.State == ConnectionState.Open) conn.Close();

            }
            catch (Exception e)
            {
                MessageBox.Show("LỖI Phần : " + e.Message, "Thông báo lỗi !", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // True only when at least one row was affected. An error is shown in a message box and
            // also yields false.
            if (i > 0) return true;
            else return false;
        }
        /// <summary>
        /// Thực Thi Scalar Return ID
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ThucThiScalar(string sql)
        {
            int i = 0;
            SqlCommand cmd;
            try
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                cmd = new SqlCommand(sql, conn);
                // A query returning no rows gives null, which converts to 0. So 0 means either no
                // row or a caught error.
                i = Convert.ToInt32(cmd.ExecuteScalar());
                if (conn.State == ConnectionState.Open) conn.Close();

            }
            catch (Exception e)
            {
                MessageBox.Show("LỖI Phần : " + e.Message, "Thông báo lỗi !", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs on success and failure alike, so the connection always ends closed.
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return i;
        }
        /// <summary>
        /// Kiểm tra sự tồn tại của trường dữ liệu
        /// </summary>
        /// <param name="nameTable">
        /// Tên bảng
        /// </param>
        /// <param name="nameFiled">
        /// Tên trường
        /// </param>
        /// <param name="value">
        /// Giá trị
        /// </param>
        /// <returns>
        /// true - Tồn tại
        /// false - Không tồn tại
        /// </returns>
        /// 
        public bool KiemTraTonTai(string nameTable, string nameFiled, string value)
        {
            string sql;
            // Table and field names go into the SQL text as given, so they must be valid
            // identifiers. Only the compared value is a parameter.
            sql = "SELECT * FROM " + nameTable + " WHERE " + nameFiled + " = @value";
            da = new SqlDataAdapter(sql, conn);
            // A null value is sent as an empty string, because a parameter holding plain null is
            // not supplied to the command.
            da.SelectCommand.Parameters.AddWithValue("@value", value ?? "");
            dt = new DataTable();
            da.Fill(dt);
            if (dt.Rows.Count > 0) return true;
            else return false;
        }
        /// <summary>
        /// Lấy ID cuối cùng của bảng
        /// </summary>
        /// <param name="nameTable">
        /// Tên bảng
        /// </param>
        /// <param name="nameFiled">
        /// Tên trường
        /// </param>
        /// <returns>
        /// Trả về giá trị cuối cùng
        /// </returns>
        /// 
        public string GetLastID(string nameTable, string nameFiled)
        {
            // Reconnects first so the query runs on a fresh connection.
            Connect();
            string sql;
            // "Last" means the highest value under the column's sort order. For a text column that
            // order is lexical, so "ID9" sorts above "ID10".
            sql = "SELECT TOP (1) " + nameFiled + " FROM " + nameTable + " ORDER BY " + nameFiled + " DESC";
            LayBangSQL(sql);
            // Reads the dt field filled by LayBangSQL. An empty table returns "".
            if (dt.Rows.Count > 0) return dt.Rows[0][nameFiled].ToString();
            else return "";
        }

        public class XML
        {
            // function to read in the XML config file to get the strings
            public static XmlDocument XMLReader(string filename)
            {

                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                doc.XmlResolver = null;

                try
                {
                    doc.Load(filename);
                }
                catch
                {
                    MessageBox.Show("Không đọc được hoặc không tồn tại tập tin cấu hình " + filename, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // On a load failure this is an empty document, and callers must check
                // DocumentElement for null.
                return doc;
            }
            public static void XMLWriter(string filename, string servname, string database, string costatus)
            {
                // A null encoding makes the writer emit UTF-8.
                XmlTextWriter textWritter = new XmlTextWriter(filename, null);
                // add formatting so the XML is easy to read in notepad
                textWritter.Formatting = Formatting.Indented;

                // write the start document tag - usually what is on line one of the xml doc <?xml version ='1.0' encoding/>
                textWritter.WriteStartDocument();

                // write the elements, first the root then down the tree.
                textWritter.WriteStartElement("config");

                // write out the start element with the name of the element - it is raw text
                textWritter.WriteStartElement("costatus");
                textWritter.WriteString(costatus);
                // end the elemet
                textWritter.WriteEndElement();

                textWritter.WriteStartElement("servername");
                textWritter.WriteString(servname);
                textWritter.WriteEndElement();

                textWritter.WriteStartElement("username");
                // Empty user name and password make GetConnect use integrated security after the
                // file is read back.
                textWritter.WriteString("");
                textWritter.WriteEndElement();

                textWritter.WriteStartElement("password");
                textWritter.WriteString("");
                textWritter.WriteEndElement();

                textWritter.WriteStartElement("database");
                textWritter.WriteString(database);
                textWritter.WriteEndElement();

                // ends the config root element
                textWritter.WriteEndElement();

                // end the document
                textWritter.WriteEndDocument();
                textWritter.Close();
            }
            public static void XMLWriter(string filename, string servname, string username, string password, string database, string costatus)
            {
                XmlTextWriter textWritter = new XmlTextWriter(filename, null);
                // add formatting so the XML is easy to read in notepad
                textWritter.Formatting = Formatting.Indented;

                // write the start document tag - usually what is on line one of the xml doc <?xml version ='1.0' encoding/>
                textWritter.WriteStartDocument();

                // write the elements, first the root then down the tree.
                textWritter.WriteStartElement("config");

                // write out the start element with the name of the element - it is raw text
                textWritter.WriteStartElement("costatus");
                textWritter.WriteString(costatus);
                // end the elemet
                textWritter.WriteEndElement();

                // The reader looks elements up by name, so the order written here does not matter
                // to it.
                textWritter.WriteStartElement("servername");
                textWritter.WriteString(servname);
                textWritter.WriteEndElement();

                textWritter.WriteStartElement("username");
                textWritter.WriteString(username);
                textWritter.WriteEndElement();

                textWritter.WriteStartElement("password");
                textWritter.WriteString(password);
                textWritter.WriteEndElement();

                textWritter.WriteStartElement("database");
                textWritter.WriteString(database);
                textWritter.WriteEndElement();

                // ends the config root element
                textWritter.WriteEndElement();

                // end the document
                textWritter.WriteEndDocument();
                textWritter.Close();
            }
        }
    }

}

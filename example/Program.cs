/*
 * Drives the DAL end to end. A first ConnectDataBase prints whatever status was saved before. The
 * command-line login is then saved with status "true", and a second instance is built to read it.
 * That instance recreates BenhNhan, inserts two rows (printing the second's ID from
 * SCOPE_IDENTITY), lists every row and runs the existence and last-ID lookups.
 */
using System;
using System.Data;
using DAL;

/// Ví dụ: lưu cấu hình kết nối rồi dùng DAL với bảng bệnh nhân.
class Program
{
    static void Main(string[] args)
    {
        ConnectDataBase db = new ConnectDataBase();
        Console.WriteLine("costatus: " + db.costatus);

        ConnectDataBase.XML.XMLWriter("Connection.xml", args[0], args[1], args[2], args[3], "true");
        db = new ConnectDataBase();

        db.ThucThiSQL("DROP TABLE IF EXISTS BenhNhan");
        db.ThucThiSQL("CREATE TABLE BenhNhan (ID INT IDENTITY(1,1) PRIMARY KEY, Ten NVARCHAR(50), Tuoi INT)");
        db.ThucThiSQL("INSERT INTO BenhNhan (Ten, Tuoi) VALUES (N'Nguyễn Văn An', 34)");
        int id = db.ThucThiScalar("INSERT INTO BenhNhan (Ten, Tuoi) VALUES (N'Trần Thị Bình', 27); SELECT SCOPE_IDENTITY()");
        Console.WriteLine("New ID: " + id);

        foreach (DataRow row in db.LayBangSQL("SELECT ID, Ten, Tuoi FROM BenhNhan").Rows)
        {
            Console.WriteLine(row["ID"] + " | " + row["Ten"] + " | " + row["Tuoi"]);
        }
        Console.WriteLine("Nguyễn Văn An exists: " + db.KiemTraTonTai("BenhNhan", "Ten", "Nguyễn Văn An"));
        Console.WriteLine("Last ID: " + db.GetLastID("BenhNhan", "ID"));
    }
}

-- Schema and seed of cas.db and demo_cas.db, shared by the service (003), the desktop client (001)
-- and the web site (002). The build runs it through the sqlcipher CLI after PRAGMA key.
-- Write-ahead logging: a reader never blocks the writers of the other parts (or of the same one).
PRAGMA journal_mode = WAL;
CREATE TABLE Settings ("key" INTEGER PRIMARY KEY, Display_Minimize INTEGER, Display_Languages INTEGER,
  Display_Pre_Add INTEGER, Emergency_No TEXT, Emergency_Interval INTEGER, Emergency_Repeat INTEGER,
  Emergency_Duration INTEGER, EmergencySoundDuration REAL, Emergency_FontColour INTEGER,
  Emergency_BGColour INTEGER, Emergency_BlinkChecked INTEGER, Emergency_Sound TEXT,
  WakeUp_Interval INTEGER, WakeUp_Repeat INTEGER, WakeUp_Duration INTEGER, WakeUpSoundDuration REAL,
  WakeUp_FontColour INTEGER, WakeUp_BGColour INTEGER, WakeUp_BlinkChecked INTEGER, WakeUp_Sound TEXT,
  DateFormat INTEGER, AutoSave_Checked INTEGER, AutoSave_Path TEXT, AutoSave_Frequency INTEGER,
  AutoSave_DayOfWeek INTEGER, AutoSave_DayOfMonth INTEGER, AutoSave_DateTime TEXT, AutoSave_Time TEXT,
  "Decimal" INTEGER, Currency TEXT, PeakColor TEXT, OffPeakColor TEXT, EconomyColor TEXT, Reset INTEGER,
  CurrentValue TEXT);
INSERT INTO Settings VALUES (1, 1, 100, 0, '', 1, 3, 10, 5, -1, -65536, 1, '', 1, 3, 10, 5, -16777216,
  -256, 1, '', 0, 0, '', 0, 0, 1, '2026-01-01 00:00:00', '2026-01-01 00:00:00', 2, '', '#FF0000',
  '#0000FF', '#008000', 99, '');

CREATE TABLE PBX (PBX_Number INTEGER PRIMARY KEY, conn_type TEXT, name TEXT, ip TEXT, Last_Date TEXT,
  save INTEGER, Password TEXT, Port_LAN TEXT, nlcode INTEGER, Flow_Control INTEGER, Parity INTEGER,
  Stop_Bit INTEGER, Length INTEGER, baud_rate INTEGER, Port_RS INTEGER, valid INTEGER, contact_list TEXT);
WITH RECURSIVE n(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM n WHERE i < 8)
INSERT INTO PBX SELECT i, CASE i WHEN 0 THEN 'RS-232C' ELSE 'LAN' || i END, '', '', '', 0, '', '', 0, 0,
  0, 0, 0, 5, 0, 0, '' FROM n;

CREATE TABLE SMDR (ID INTEGER PRIMARY KEY AUTOINCREMENT, SortDateTime TEXT, Manipulated INTEGER,
  Receive_Date TEXT, Error INTEGER, Raw_Data TEXT, PBX_Name TEXT, Section TEXT, Contact_Name TEXT,
  Time TEXT, Date TEXT, Call_Type INTEGER, DateTime INTEGER, Ext TEXT, CO TEXT, Dial_Number TEXT,
  Ring TEXT, Duration TEXT, ACC_Code TEXT, CD TEXT, Call_Charges REAL, PBX_Number INTEGER,
  Phone_Number TEXT, Phone_Name TEXT, Auto_Saved INTEGER);

CREATE TABLE Contacts (ext_flag INTEGER, contact_name TEXT, last_name TEXT, first_name TEXT,
  contact_type TEXT, door_no TEXT, sensor_no TEXT, phone_office TEXT, phone_mobile TEXT, phone_home TEXT,
  email TEXT, company_name TEXT, department TEXT, section TEXT, address TEXT, postcode TEXT, fax TEXT,
  image_url TEXT, ring_url TEXT, st_url TEXT, nd_url TEXT, th_url TEXT, memo TEXT, pbx_id INTEGER);

CREATE TABLE Users (id INTEGER PRIMARY KEY, username TEXT UNIQUE, password TEXT, retry_next TEXT,
  retry_count INTEGER, active_session TEXT, display INTEGER);
-- user admin, password admin (SHA-1 bytes as upper-case hex without zero padding)
INSERT INTO Users VALUES (1, 'admin', 'D033E22AE348AEB566FC214AEC3585C4DA997', '', 0, '', 20);

CREATE TABLE Languages (ID INTEGER PRIMARY KEY, Language TEXT, filename TEXT);
INSERT INTO Languages VALUES (1, 'English', ''), (10, 'English', '');

CREATE TABLE CO_Table (PBX_Number INTEGER, CO TEXT, Charge_Calculation INTEGER, Table_Number INTEGER,
  PRIMARY KEY (PBX_Number, CO));
WITH RECURSIVE p(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM p WHERE i < 8),
  c(j) AS (SELECT 1 UNION ALL SELECT j + 1 FROM c WHERE j < 50)
INSERT INTO CO_Table SELECT i, substr('0' || j, -2), 0, 1 FROM p, c;

CREATE TABLE Time_Table (PBX_Number INTEGER, Table_Number INTEGER, Day INTEGER, Time INTEGER, OPE TEXT,
  PRIMARY KEY (PBX_Number, Table_Number, Day, Time));
WITH RECURSIVE p(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM p WHERE i < 8),
  t(k) AS (SELECT 1 UNION ALL SELECT k + 1 FROM t WHERE k < 4),
  d(m) AS (SELECT 0 UNION ALL SELECT m + 1 FROM d WHERE m < 7),
  h(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM h WHERE n < 23)
INSERT INTO Time_Table SELECT i, k, m, n, 'P' FROM p, t, d, h;

CREATE TABLE Charge_Table (PBX_Number INTEGER, Table_Number INTEGER, OPE TEXT, Location_Number INTEGER,
  Leading_Number TEXT, Flat_Charge REAL, Flat_Charge_Duration INTEGER, Unit_Charge REAL,
  Unit_Charge_Duration INTEGER, PRIMARY KEY (PBX_Number, Table_Number, OPE, Location_Number));
WITH RECURSIVE p(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM p WHERE i < 8),
  t(k) AS (SELECT 1 UNION ALL SELECT k + 1 FROM t WHERE k < 4),
  o(ope) AS (VALUES ('P'), ('O'), ('E')),
  l(n) AS (SELECT 0 UNION ALL SELECT n + 1 FROM l WHERE n < 99)
INSERT INTO Charge_Table SELECT i, k, ope, n, '', 0, 60, 0, 60 FROM p, t, o, l;

CREATE TABLE Holiday_Table (PBX_Number INTEGER, Number INTEGER, Enable INTEGER, Start_Day INTEGER,
  Start_Month INTEGER, End_Day INTEGER, End_Month INTEGER, PRIMARY KEY (PBX_Number, Number));
WITH RECURSIVE p(i) AS (SELECT 0 UNION ALL SELECT i + 1 FROM p WHERE i < 8),
  s(j) AS (SELECT 1 UNION ALL SELECT j + 1 FROM s WHERE j < 10)
INSERT INTO Holiday_Table SELECT i, j, 0, 1, 1, 1, 1 FROM p, s;

-- Schema of the SQL Server stand-in (server.py): the tables the program reads, in SQLite syntax.
-- Dates/times are stored as text 'YYYY-MM-DD HH:MM:SS' / 'YYYY-MM-DD'.
CREATE TABLE HotelEnvironmentSettings (ParamCode TEXT PRIMARY KEY, ParamValue TEXT);
INSERT INTO HotelEnvironmentSettings VALUES ('DatabaseVersion', 'SR2.0');
CREATE TABLE HotelBaseInfo (HotelName TEXT);
INSERT INTO HotelBaseInfo VALUES ('Sample Restaurant');
CREATE TABLE BusinessHours (BusinessHoursId INTEGER PRIMARY KEY, Code TEXT, Name TEXT, Remark TEXT, BeginTime TEXT, EndTime TEXT, IsInActive INTEGER NOT NULL DEFAULT 0);
INSERT INTO BusinessHours VALUES (1, '01', 'Lunch', '', '06:00:00', '16:00:00', 0);
INSERT INTO BusinessHours VALUES (2, '02', 'Dinner', '', '16:00:00', '06:00:00', 0);
CREATE TABLE Bill (BillId INTEGER PRIMARY KEY, BillNo TEXT, TableNo TEXT, GuestCount INTEGER, Amount REAL, OpenTime DATETIME, BusinessDate DATETIME);
CREATE TABLE DiningTableStatus (TableId INTEGER PRIMARY KEY, TableNo TEXT, Status TEXT, BusinessDate DATETIME, BusinessHoursId INTEGER, PricePromotionDis REAL, UpdateTime DATETIME);
CREATE TABLE ClubCard (CardId INTEGER PRIMARY KEY, CardNo TEXT, MemberName TEXT, Balance REAL, UpdateTime DATETIME);
CREATE TABLE Dish (DishId INTEGER PRIMARY KEY, DishCode TEXT, DishName TEXT, Price REAL);

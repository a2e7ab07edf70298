ATTACH ':memory:' AS RemsdaqTables;
CREATE TABLE RemsdaqTables.IDHolder (IDHolderID, Surname, FirstName, Title);
CREATE TABLE RemsdaqTables.Identifier (IdentifierID, IDHolderID, HotStamp);
CREATE TABLE RemsdaqTables.Event (EventID, IdentifierID);
CREATE TABLE RemsdaqTables.FTSEnglish (EventID, EventClass, EventTime, EventText);
INSERT INTO RemsdaqTables.IDHolder VALUES (1, 'Rao', 'Anita', 'E101'), (2, 'Iyer', 'Ravi', NULL);
INSERT INTO RemsdaqTables.Identifier VALUES (11, 1, '40021'), (12, 2, '40022');
INSERT INTO RemsdaqTables.Event VALUES (101, 11), (102, 12), (103, 11), (104, 12);
INSERT INTO RemsdaqTables.FTSEnglish VALUES
  (101, 1, date('now','localtime') || ' 02:30:00', 'Access Granted'),
  (102, 1, date('now','localtime') || ' 09:15:00', 'Access Granted'),
  (103, 1, date('now','localtime') || ' 20:00:00', 'Access Granted'),
  (104, 2, date('now','localtime') || ' 11:00:00', 'Door Forced');

-- Sample data for a database made from schema.sql: buildings in towns (one lookup column, one double
-- column), their units through a link, a photo in the document catalog, and one stored report.
CREATE TABLE TOWNS (ID INTEGER PRIMARY KEY, NAME TEXT);
INSERT INTO TOWNS VALUES (1, 'Milano'), (2, 'Torino');
CREATE TABLE BUILDINGS (ID INTEGER PRIMARY KEY, NAME TEXT, TOWN INTEGER, AREA DOUBLE, NOTES TEXT);
INSERT INTO BUILDINGS VALUES (1, 'Town hall', 1, 120.456, 'Seat of the council'), (2, 'School', 2, 98.5, NULL),
  (3, 'Library', 1, 45.125, NULL), (4, 'Museum', 2, 300, NULL);
CREATE TABLE UNITS (ID INTEGER PRIMARY KEY, BUILDING_ID INTEGER, NAME TEXT, RENT DOUBLE);
INSERT INTO UNITS VALUES (1, 1, 'Office A', 850.5), (2, 1, 'Office B', 620), (3, 3, 'Reading room', 410.25);

INSERT INTO [$$Classes] VALUES ('BUILDINGS', 'Buildings', 'BUILDINGS'), ('UNITS', 'Units', 'UNITS'),
  ('TOWNS', 'Towns', 'TOWNS');
INSERT INTO [$$Columns] (TABLE_NAME, NAME, DESCRIPTION, DATA_TYPE, LENGTH, IS_KEY) VALUES
  ('BUILDINGS', 'ID', 'Code', 'DT_INTEGER', 0, 1), ('BUILDINGS', 'NAME', 'Name', 'DT_STRING', 30, 0),
  ('BUILDINGS', 'TOWN', 'Town', 'DT_INTEGER', 0, 0), ('BUILDINGS', 'AREA', 'Area', 'DT_DOUBLE', 3, 0),
  ('BUILDINGS', 'NOTES', 'Notes', 'DT_MEMO', 0, 0),
  ('UNITS', 'ID', 'Code', 'DT_INTEGER', 0, 1), ('UNITS', 'BUILDING_ID', 'Building', 'DT_INTEGER', 0, 0),
  ('UNITS', 'NAME', 'Unit', 'DT_STRING', 20, 0), ('UNITS', 'RENT', 'Rent', 'DT_DOUBLE', 2, 0),
  ('TOWNS', 'ID', 'Code', 'DT_INTEGER', 0, 1), ('TOWNS', 'NAME', 'Name', 'DT_STRING', 30, 0);
INSERT INTO [$$Lookups] (TABLE_NAME, COLUMN_NAME, QUERY) VALUES
  ('BUILDINGS', 'TOWN', 'SELECT ID AS CODICE, NAME AS DESCRIZIONE FROM TOWNS');
INSERT INTO [$$Links] VALUES ('BUILDING_UNITS', 'BUILDINGS', 'ID', 'UNITS', 'BUILDING_ID');

INSERT INTO [$$DOCCAT_CATEGORIES] VALUES (1, 'None'), (2, 'Photos');
INSERT INTO [$$DOCCAT_TYPES] VALUES (1, 'Image'), (2, 'Drawing');
INSERT INTO [$$DOCCAT_DOCUMENT_ALIASES] VALUES (1, 'Archive');
INSERT INTO [$$DOCCAT_DOCUMENTS] VALUES (1, 'BUILDINGS!1', 1, 1, '/archive/photos/', 'townhall.jpg', 'townhall.jpg');

INSERT INTO [$$Reports] (NAME, DESCRIPTION, CLASS_CODE, LINK_NAME, COLUMNS, LINK_COLUMNS, LAYOUT) VALUES
  ('Buildings', 'Buildings with their units and photos', 'BUILDINGS', 'BUILDING_UNITS', 'NAME,TOWN,AREA', 'NAME,RENT', 1);
INSERT INTO [$$SubReports] VALUES (1, 1, 1, 0, 0);

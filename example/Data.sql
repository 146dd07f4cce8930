CREATE TABLE Customer (Code TEXT PRIMARY KEY, Name TEXT, City TEXT);
INSERT INTO Customer VALUES ('C001', 'Anderson Trading', 'Oslo');
INSERT INTO Customer VALUES ('C002', 'Atlas Supplies', 'Lyon');
INSERT INTO Customer VALUES ('C003', 'Baker & Sons', 'Leeds');
INSERT INTO Customer VALUES ('C004', 'Blue River Foods', 'Porto');
INSERT INTO Customer VALUES ('C005', 'Castle Hardware', 'Graz');
INSERT INTO Customer VALUES ('C006', 'Delta Marine', 'Gdansk');

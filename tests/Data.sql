CREATE TABLE Customer (Code TEXT PRIMARY KEY, Name TEXT, City TEXT);
INSERT INTO Customer VALUES ('C001', 'Anderson Trading', 'Oslo');
INSERT INTO Customer VALUES ('C002', 'Atlas Supplies', 'Lyon');
INSERT INTO Customer VALUES ('C003', 'Baker and Sons', 'Leeds');
INSERT INTO Customer VALUES ('C004', 'Blue River Foods', 'Oslo');
INSERT INTO Customer VALUES ('C005', 'Castle Hardware', 'Graz');

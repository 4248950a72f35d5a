-- Stand-in data for the store's Oracle database STORE_DB: only the tables and columns that
-- MainFrame's two queries read. Load it with: sqlite3 STORE_DB.sqlite < stubs/STORE_DB.sql
CREATE TABLE smstoreunits (article TEXT, barcode TEXT);
CREATE TABLE smcard (article TEXT, name TEXT, mesabbrev TEXT);
CREATE TABLE smgoods (article TEXT, storeloc INTEGER, quantity NUMERIC);
CREATE TABLE smstocklevels (article TEXT, storeloc INTEGER, salerate NUMERIC);
CREATE TABLE smprices (article TEXT, storeloc INTEGER, pricetype INTEGER, price NUMERIC);

INSERT INTO smstoreunits VALUES ('1001', '4600000000011'), ('1001', '4600000000028'), ('1002', '4600000000035'), ('1006', '4600000000042');

INSERT INTO smcard VALUES
  ('1001', 'Молоко', 'шт'),
  ('1002', 'Хлеб', 'шт'),
  ('1003', 'Сахар', 'кг'),
  ('1004', 'Соль', 'кг'),
  ('1005', 'Чай', 'уп'),
  ('1006', 'Кофе', 'уп');

-- 1001 and 1006 in stock; 1002 at zero and 1003 below zero; 1004 at storeloc 20; 1005 without a price the filter keeps.
INSERT INTO smgoods VALUES ('1001', 2, 10), ('1002', 8, 0), ('1003', 19, -2), ('1004', 20, 5), ('1005', 11, 7), ('1006', 10, 3);
INSERT INTO smstocklevels VALUES ('1001', 2, 0.4), ('1002', 8, 1), ('1003', 19, 0.2), ('1004', 20, 1), ('1005', 11, 1), ('1006', 10, 1.234);
INSERT INTO smprices VALUES ('1001', 2, 0, 55.5), ('1002', 8, 3, 30), ('1003', 19, 1, 80), ('1004', 20, 0, 15), ('1005', 11, 0, 120), ('1006', 10, 3, 250);

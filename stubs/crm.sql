-- Sample database for the ADO datasource: the catalogs crm and shop, and the user the plug-in connects as.
CREATE DATABASE IF NOT EXISTS crm;
CREATE DATABASE IF NOT EXISTS shop;

CREATE OR REPLACE TABLE crm.contacts (
    id INT PRIMARY KEY,
    name VARCHAR(100) NOT NULL,
    phone VARCHAR(30),
    created DATE
);
INSERT INTO crm.contacts VALUES
    (1, 'Anna de Vries', '+31 20 123 4567', '2024-01-15'),
    (2, 'Bram Jansen', '06-12345678', '2024-02-03'),
    (3, 'Chris Bakker', '(010) 765 4321', '2024-03-21'),
    (4, 'Dewi Smit', NULL, '2024-04-30'),
    (5, 'Eva Visser', '+32 2 555 12 34', '2024-05-12');
CREATE OR REPLACE VIEW crm.contact_names AS SELECT id, name FROM crm.contacts;

CREATE OR REPLACE TABLE shop.orders (
    id INT PRIMARY KEY,
    contact_id INT NOT NULL,
    amount DECIMAL(10,2) NOT NULL
);
INSERT INTO shop.orders VALUES (1, 1, 19.95), (2, 3, 250.00);

CREATE USER IF NOT EXISTS 'rus2015'@'localhost' IDENTIFIED BY 'import';
GRANT SELECT, SHOW VIEW ON crm.* TO 'rus2015'@'localhost';
GRANT SELECT, SHOW VIEW ON shop.* TO 'rus2015'@'localhost';

CREATE DATABASE IF NOT EXISTS onlinelabmas;
USE onlinelabmas;

CREATE TABLE IF NOT EXISTS usermaster (
    username VARCHAR(50),
    password VARCHAR(50),
    status INT,
    labcode VARCHAR(20),
    counter VARCHAR(20),
    labname VARCHAR(100),
    labaddress VARCHAR(200),
    scanlink VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS testmaster (
    labcode VARCHAR(20),
    testname VARCHAR(100),
    testamount DECIMAL(10,2)
);

CREATE TABLE IF NOT EXISTS billing (
    labcode VARCHAR(20),
    recno INT,
    recdate DATE,
    counter VARCHAR(20),
    patient VARCHAR(100),
    age VARCHAR(10),
    gender VARCHAR(10),
    mobile VARCHAR(15),
    dues DECIMAL(10,2)
);

CREATE TABLE IF NOT EXISTS report (
    labcode VARCHAR(20),
    regdid INT,
    regddate DATE,
    repdate VARCHAR(20),
    patient VARCHAR(100),
    repdoctor VARCHAR(100),
    testname VARCHAR(100),
    repinv VARCHAR(100),
    repres VARCHAR(50),
    repunit VARCHAR(20),
    reprange VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS report_pdf (
    labcode VARCHAR(20),
    labregdid INT,
    filepath VARCHAR(300)
);

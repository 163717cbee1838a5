SITE = src/FilesExplorer
BIN = $(SITE)/bin
PORT ?= 8080
REFS = -r:System.Web -r:System.Data -r:System.Drawing -r:System.Configuration -r:Mono.Data.Sqlite

all: $(BIN)/RalroZo.FilesWebPages.dll $(BIN)/RalroZo.FilesWebPages.dll.config $(BIN)/libkernel32.so $(SITE)/FilesRar.exe $(SITE)/database/FilesNet.db

$(BIN)/RalroZo.FilesWebPages.dll: $(shell find src stubs/OleDb -name '*.cs')
	mkdir -p $(BIN)
	mcs -target:library -nowarn:436 -out:$@ $(REFS) $^

# kernel32's CreateDirectory for DirHelper, mapped from kernel32.dll (stubs/kernel32.c)
$(BIN)/RalroZo.FilesWebPages.dll.config:
	mkdir -p $(BIN)
	echo '<configuration><dllmap dll="kernel32.dll" target="libkernel32.so"/></configuration>' > $@

$(BIN)/libkernel32.so: stubs/kernel32.c
	mkdir -p $(BIN)
	gcc -shared -fPIC -o $@ $<

# the archive program the site starts (stubs/FilesRar)
$(SITE)/FilesRar.exe: stubs/FilesRar/FilesRar.cs
	mcs -out:$@ -r:System.IO.Compression $<

# made once from FilesNet.sql; an existing database is never overwritten
$(SITE)/database/FilesNet.db:
	sqlite3 $@ < $(SITE)/database/FilesNet.sql

run: all
	./serve.sh $(SITE) $(PORT)

test: all
	dotnet test tests

clean:
	rm -rf $(BIN) $(SITE)/FilesRar.exe

.PHONY: all run test clean
